// Stand-in for the Drawing2D renderer library: its effects. "chromaKey" makes the pixels whose
// colour is near the key colour transparent, with a soft edge between two limits.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Drawing2D
{
    internal abstract class GdiEffect : IEffect
    {
        protected readonly Dictionary<string, float[]> values = new Dictionary<string, float[]>();

        public void SetValue(string name, float value)
        {
            SetValue(name, new float[] { value });
        }

        public void SetValue(string name, float[] value)
        {
            if (!IsParameter(name, value.Length))
                throw new ArgumentException("The effect has no parameter " + name + " of " + value.Length + " values.", "name");
            values[name] = (float[])value.Clone();
        }

        protected abstract bool IsParameter(string name, int count);

        /// <summary>
        /// Gives the source as the effect changes it; the result is valid until the next call.
        /// </summary>
        public abstract Bitmap Apply(Bitmap source);
    }

    /// <summary>
    /// Compares colours by chroma (the Cb/Cr plane of BT.601 on sRGB values), so shading on the
    /// backing keys much like the lit part. A pixel within backingLimit of the key becomes fully
    /// transparent, one beyond foregroundLimit keeps its alpha, and between the two its alpha is
    /// scaled linearly. keyColorRgb is linear scRGB with alpha last.
    /// </summary>
    internal class ChromaKeyEffect : GdiEffect
    {
        private Bitmap output;

        public ChromaKeyEffect()
        {
            values["foregroundLimit"] = new float[] { 0.4f };
            values["backingLimit"] = new float[] { 0.2f };
            values["keyColorRgb"] = new float[] { 0f, 1f, 0f, 1f };
        }

        protected override bool IsParameter(string name, int count)
        {
            if (name == "foregroundLimit" || name == "backingLimit")
                return count == 1;
            return name == "keyColorRgb" && count == 4;
        }

        public override unsafe Bitmap Apply(Bitmap source)
        {
            if (output == null || output.Width != source.Width || output.Height != source.Height)
            {
                if (output != null)
                    output.Dispose();
                output = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
            }

            float[] key = values["keyColorRgb"];
            float keyCb, keyCr;
            Chroma(ToSrgb(key[0]), ToSrgb(key[1]), ToSrgb(key[2]), out keyCb, out keyCr);
            float low = Math.Min(values["backingLimit"][0], values["foregroundLimit"][0]);
            float high = Math.Max(values["backingLimit"][0], values["foregroundLimit"][0]);

            Rectangle all = new Rectangle(0, 0, source.Width, source.Height);
            BitmapData from = source.LockBits(all, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData to = output.LockBits(all, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < source.Height; y++)
                {
                    byte* s = (byte*)from.Scan0 + (long)y * from.Stride;
                    byte* d = (byte*)to.Scan0 + (long)y * to.Stride;
                    for (int x = 0; x < source.Width; x++, s += 4, d += 4)
                    {
                        float cb, cr;
                        Chroma(s[2] / 255f, s[1] / 255f, s[0] / 255f, out cb, out cr);
                        float distance = (float)Math.Sqrt((cb - keyCb) * (cb - keyCb) + (cr - keyCr) * (cr - keyCr));
                        float keep;
                        if (distance >= high)
                            keep = 1f;
                        else if (distance <= low)
                            keep = 0f;
                        else
                            keep = (distance - low) / (high - low);
                        d[0] = s[0];
                        d[1] = s[1];
                        d[2] = s[2];
                        d[3] = (byte)(s[3] * keep + 0.5f);
                    }
                }
            }
            finally
            {
                source.UnlockBits(from);
                output.UnlockBits(to);
            }
            return output;
        }

        private static void Chroma(float r, float g, float b, out float cb, out float cr)
        {
            cb = -0.168736f * r - 0.331264f * g + 0.5f * b;
            cr = 0.5f * r - 0.418688f * g - 0.081312f * b;
        }

        private static float ToSrgb(float linear)
        {
            if (linear <= 0.0031308f)
                return 12.92f * linear;
            return 1.055f * (float)Math.Pow(linear, 1.0 / 2.4) - 0.055f;
        }
    }
}
