using System;

namespace ValsaLix.View
{
    /// <summary>
    /// The command parameter of a recent-file menu entry: its position in the MRU list.
    /// </summary>
    public class OpenRecentEventArgs : EventArgs
    {
        public OpenRecentEventArgs(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }
}
