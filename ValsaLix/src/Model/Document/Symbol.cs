using System;
using System.Collections.Generic;

namespace ValsaLix.Model.Document
{
    /// <summary>
    /// A symbol of the palette. It has one frame, or several that play in turn as an animation.
    /// </summary>
    public class Symbol
    {
        public Symbol(string id, string description, IList<SymbolFrame> frames, int frameDuration)
        {
            if (frames == null || frames.Count == 0)
            {
                throw new ArgumentException("A symbol needs at least one frame", "frames");
            }

            Id = id;
            Description = description;
            Frames = frames;
            FrameDuration = frameDuration;
        }

        public string Id { get; private set; }

        public string Description { get; private set; }

        public IList<SymbolFrame> Frames { get; private set; }

        /// <summary>
        /// Milliseconds each frame shows; 0 keeps the first frame.
        /// </summary>
        public int FrameDuration { get; private set; }

        public SymbolFrame GetPaletteFrame()
        {
            return Frames[0];
        }

        /// <summary>
        /// The frame shown at the given time. For example, three frames of 500 ms give frame 1 at
        /// 700 ms and frame 0 again at 1500 ms.
        /// </summary>
        public SymbolFrame GetFrame(int tickCount)
        {
            if (FrameDuration <= 0 || Frames.Count == 1)
            {
                return Frames[0];
            }

            return Frames[(int)((uint)tickCount / (uint)FrameDuration % (uint)Frames.Count)];
        }
    }
}
