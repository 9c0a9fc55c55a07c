// Stand-in for the Apitron PDF Rasterizer library: a PDF document, its pages and their rendering,
// handing the real work on to Docnet.Core (PDFium).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Apitron.PDF.Rasterizer.Configuration;
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;

namespace Apitron.PDF.Rasterizer
{
    public class Document
    {
        private readonly byte[] content;

        /// <summary>
        /// Reads the whole stream; the stream may be closed afterwards.
        /// </summary>
        public Document(Stream stream)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                content = copy.ToArray();
            }

            List<Page> pages = new List<Page>();
            // at scale 1 PDFium gives the page size in points
            using (IDocReader reader = DocLib.Instance.GetDocReader(content, new PageDimensions(1.0)))
            {
                int count = reader.GetPageCount();
                for (int i = 0; i < count; i++)
                {
                    using (IPageReader pageReader = reader.GetPageReader(i))
                    {
                        pages.Add(new Page(this, i, pageReader.GetPageWidth(), pageReader.GetPageHeight()));
                    }
                }
            }
            Pages = new ReadOnlyCollection<Page>(pages);
        }

        public IList<Page> Pages { get; private set; }

        /// <summary>
        /// BGRA pixels of the page at scale, with their size.
        /// </summary>
        internal byte[] RenderPage(int index, double scale, out int width, out int height)
        {
            using (IDocReader reader = DocLib.Instance.GetDocReader(content, new PageDimensions(scale)))
            using (IPageReader pageReader = reader.GetPageReader(index))
            {
                width = pageReader.GetPageWidth();
                height = pageReader.GetPageHeight();
                return pageReader.GetImage(RenderFlags.RenderAnnotations);
            }
        }
    }

    public class Page
    {
        private readonly Document document;
        private readonly int index;

        internal Page(Document document, int index, double width, double height)
        {
            this.document = document;
            this.index = index;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The size of the page in points (1/72 inch).
        /// </summary>
        public double Width { get; private set; }

        public double Height { get; private set; }

        /// <summary>
        /// Draws the page on white paper, stretched to width x height pixels. The last argument
        /// is for options this version has none of: it must be null.
        /// </summary>
        public Bitmap Render(int width, int height, RenderingSettings settings, object options)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(width <= 0 ? "width" : "height");
            if (settings == null)
                throw new ArgumentNullException("settings");
            if (options != null)
                throw new ArgumentException("No options are supported.", "options");

            // rendered at least as large as asked, so the stretch below only ever shrinks
            double scale = Math.Max(width / Width, height / Height);
            int pageWidth, pageHeight;
            byte[] pixels = document.RenderPage(index, scale, out pageWidth, out pageHeight);

            using (Bitmap page = new Bitmap(pageWidth, pageHeight, PixelFormat.Format32bppArgb))
            {
                BitmapData data = page.LockBits(new Rectangle(0, 0, pageWidth, pageHeight), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < pageHeight; y++)
                    {
                        Marshal.Copy(pixels, y * pageWidth * 4, data.Scan0 + y * data.Stride, pageWidth * 4);
                    }
                }
                finally
                {
                    page.UnlockBits(data);
                }

                Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                using (Graphics graphics = Graphics.FromImage(result))
                {
                    // PDFium leaves unpainted parts transparent
                    graphics.Clear(Color.White);
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    graphics.DrawImage(page, new Rectangle(0, 0, width, height));
                }
                return result;
            }
        }
    }
}
