using System.Collections.Generic;
using System.Windows;
using ValsaLix.Model.Document;

namespace ValsaLix.Model.Commands
{
    /// <summary>
    /// Gives a slide another backdrop; undo restores the one it had before. Placed symbols keep
    /// their place relative to the critical region: a symbol at the centre of the old region ends up
    /// at the centre of the new one, even when the two images differ in size.
    /// </summary>
    public class SetSlideBackgroundCommand : Command
    {
        private readonly Map map;
        private readonly MapBackdrop backdrop;
        private MapBackdrop oldBackdrop;
        private List<Point> oldPositions;

        public SetSlideBackgroundCommand(Map map, MapBackdrop backdrop)
        {
            this.map = map;
            this.backdrop = backdrop;
        }

        public override void Do()
        {
            oldBackdrop = map.Backdrop;
            oldPositions = new List<Point>();
            foreach (PlacedSymbol placed in map.Symbols)
            {
                oldPositions.Add(placed.Position);
            }

            if (oldBackdrop != null && backdrop != null)
            {
                Rect from = oldBackdrop.CriticalRegion;
                Rect to = backdrop.CriticalRegion;
                if (from.Width > 0 && from.Height > 0)
                {
                    foreach (PlacedSymbol placed in map.Symbols)
                    {
                        placed.Position = new Point(
                            to.X + (placed.Position.X - from.X) * to.Width / from.Width,
                            to.Y + (placed.Position.Y - from.Y) * to.Height / from.Height);
                    }
                }
            }

            map.Backdrop = backdrop;
        }

        public override void Undo()
        {
            map.Backdrop = oldBackdrop;
            for (int i = 0; i < oldPositions.Count; i++)
            {
                map.Symbols[i].Position = oldPositions[i];
            }
        }
    }
}
