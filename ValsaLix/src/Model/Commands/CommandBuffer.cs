using System;
using System.Collections.Generic;

namespace ValsaLix.Model.Commands
{
    /// <summary>
    /// Undo and redo history. Commands are kept in blocks, and a block is undone and redone as one
    /// step. A command applied outside BeginBlock/AppendBlock ... EndBlock is a block of its own.
    /// AppendBlock reopens the last block, so a run of keystrokes or slider moves folds into one
    /// step. Applying a command drops everything that could be redone.
    /// </summary>
    public class CommandBuffer
    {
        private readonly List<List<Command>> undoBlocks = new List<List<Command>>();
        private readonly List<List<Command>> redoBlocks = new List<List<Command>>();
        private List<Command> openBlock;
        private int openDepth;

        /// <summary>
        /// Raised after every Apply, Undo and Redo.
        /// </summary>
        public event EventHandler Changed;

        public bool CanUndo
        {
            get { return undoBlocks.Count > 0 || (openBlock != null && openBlock.Count > 0); }
        }

        public bool CanRedo
        {
            get { return redoBlocks.Count > 0; }
        }

        /// <summary>
        /// Starts a new block; commands applied until EndBlock join it. Inside an open block it only
        /// nests, and the commands keep joining the open block.
        /// </summary>
        public void BeginBlock()
        {
            if (openDepth == 0)
            {
                openBlock = new List<Command>();
            }

            openDepth++;
        }

        /// <summary>
        /// Reopens the last block, so the commands applied until EndBlock are undone together with
        /// it. With no block to reopen it starts a new one.
        /// </summary>
        public void AppendBlock()
        {
            if (openDepth == 0)
            {
                if (undoBlocks.Count > 0)
                {
                    openBlock = undoBlocks[undoBlocks.Count - 1];
                    undoBlocks.RemoveAt(undoBlocks.Count - 1);
                }
                else
                {
                    openBlock = new List<Command>();
                }
            }

            openDepth++;
        }

        /// <summary>
        /// Closes the block opened by the matching BeginBlock or AppendBlock. An empty block leaves
        /// no trace in the history.
        /// </summary>
        public void EndBlock()
        {
            if (openDepth == 0)
            {
                throw new InvalidOperationException("EndBlock without BeginBlock or AppendBlock");
            }

            openDepth--;
            if (openDepth == 0)
            {
                if (openBlock.Count > 0)
                {
                    undoBlocks.Add(openBlock);
                }

                openBlock = null;
            }
        }

        public void Apply(Command command)
        {
            command.Do();
            redoBlocks.Clear();

            if (openBlock != null)
            {
                openBlock.Add(command);
            }
            else
            {
                undoBlocks.Add(new List<Command> { command });
            }

            OnChanged();
        }

        /// <summary>
        /// The last applied command still in the history, or null when there is none.
        /// </summary>
        public Command Peek()
        {
            if (openBlock != null && openBlock.Count > 0)
            {
                return openBlock[openBlock.Count - 1];
            }

            if (undoBlocks.Count > 0)
            {
                List<Command> last = undoBlocks[undoBlocks.Count - 1];
                return last[last.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// Takes back the last block, its commands in reverse order. Does nothing when there is
        /// nothing to undo.
        /// </summary>
        public void Undo()
        {
            CloseOpenBlock();
            if (undoBlocks.Count == 0)
            {
                return;
            }

            List<Command> block = undoBlocks[undoBlocks.Count - 1];
            undoBlocks.RemoveAt(undoBlocks.Count - 1);
            for (int i = block.Count - 1; i >= 0; i--)
            {
                block[i].Undo();
            }

            redoBlocks.Add(block);
            OnChanged();
        }

        /// <summary>
        /// Does the last undone block again, its commands in their first order. Does nothing when
        /// there is nothing to redo.
        /// </summary>
        public void Redo()
        {
            CloseOpenBlock();
            if (redoBlocks.Count == 0)
            {
                return;
            }

            List<Command> block = redoBlocks[redoBlocks.Count - 1];
            redoBlocks.RemoveAt(redoBlocks.Count - 1);
            foreach (Command command in block)
            {
                command.Do();
            }

            undoBlocks.Add(block);
            OnChanged();
        }

        /// <summary>
        /// An undo or redo while a block is open ends that block first, so the history stays in
        /// order.
        /// </summary>
        private void CloseOpenBlock()
        {
            if (openDepth > 0)
            {
                openDepth = 1;
                EndBlock();
            }
        }

        private void OnChanged()
        {
            var handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
