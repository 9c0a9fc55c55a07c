using System.Linq;
using ValsaLix.Model.Commands;
using ValsaLix.Model.Document;
using ValsaLix.MVVMLib;
using Xunit;

namespace Tests.ValsaLix
{
    // Undo steps as the script box and the scale slider make them, and the "open recent" list.
    public class UndoTests
    {
        [Fact]
        public void ABlockIsUndoneAndRedoneAsOneStep()
        {
            // A new map has an empty script and a scale of 1, which is what the undo below returns
            // to.
            var map = new Map(null);
            var buffer = new CommandBuffer();
            Assert.False(buffer.CanUndo);

            // Everything applied between BeginBlock and EndBlock is one undo step.
            buffer.BeginBlock();
            buffer.Apply(new SetScriptTextCommand(map, "Rain"));
            buffer.Apply(new SetSymbolScaleCommand(map, 2));
            buffer.EndBlock();
            buffer.Undo();

            Assert.Equal("", map.Script);
            Assert.Equal(1, map.SymbolScale);
            Assert.False(buffer.CanUndo);
            Assert.True(buffer.CanRedo);

            buffer.Redo();
            Assert.Equal("Rain", map.Script);
            Assert.Equal(2, map.SymbolScale);
            Assert.False(buffer.CanRedo);
        }

        [Fact]
        public void TypingFoldsIntoTheLastStepAndANewChangeDropsRedo()
        {
            var map = new Map(null);
            var buffer = new CommandBuffer();
            buffer.Apply(new SetSymbolScaleCommand(map, 2));
            foreach (string text in new[] { "R", "Ra", "Rain" })
            {
                // Consecutive text edits join the previous block. One undo then removes all three
                // keystrokes but not the scale change.
                if (buffer.Peek() is SetScriptTextCommand)
                    buffer.AppendBlock();
                else
                    buffer.BeginBlock();
                buffer.Apply(new SetScriptTextCommand(map, text));
                buffer.EndBlock();
            }

            buffer.Undo();
            Assert.Equal("", map.Script);
            Assert.Equal(2, map.SymbolScale);

            // A new change after an undo discards the redo history.
            buffer.Apply(new SetSymbolScaleCommand(map, 3));
            Assert.False(buffer.CanRedo);
        }

        [Fact]
        public void RecentFilesAreMostRecentFirstBoundedAndWithoutDuplicates()
        {
            // The capacity is 3 and names are case-insensitive. "A.KSICP" replaces "a.ksicp" at
            // the front with its new spelling, and "d.ksicp" pushes out "b.ksicp".
            var mru = new MruList<string>(3, System.StringComparer.OrdinalIgnoreCase);
            foreach (string file in new[] { "a.ksicp", "b.ksicp", "c.ksicp", "A.KSICP", "d.ksicp" })
                mru.Add(file);

            Assert.Equal(new[] { "d.ksicp", "A.KSICP", "c.ksicp" }, mru.ToArray());
        }
    }
}
