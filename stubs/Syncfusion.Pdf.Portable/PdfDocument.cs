// Stand-in for Syncfusion's PdfDocument and its pages and templates (Syncfusion.Pdf): a document
// keeps its pages as recorded drawings (and pages merged in from saved PDFs); Save writes them
// through PdfSharpCore as a real PDF, each page in the document's orientation with the document's
// top template drawn above the page's content.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf.IO;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    /// <summary>
    /// Which way up the pages are.
    /// </summary>
    public enum PdfPageOrientation
    {
        Portrait,
        Landscape
    }

    /// <summary>
    /// The pages' orientation; pages are A4 with 40-point margins.
    /// </summary>
    public class PdfPageSettings
    {
        internal const float Margin = 40;

        public PdfPageOrientation Orientation { get; set; }

        internal SizeF Size => Orientation == PdfPageOrientation.Landscape ? new SizeF(842, 595) : new SizeF(595, 842);
    }

    /// <summary>
    /// An area drawn on every page, e.g. the header above the content.
    /// </summary>
    public class PdfPageTemplateElement
    {
        public PdfPageTemplateElement(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public PdfGraphics Graphics { get; } = new PdfGraphics();

        internal float Width { get; }

        internal float Height { get; }
    }

    /// <summary>
    /// The templates drawn on each page of a document.
    /// </summary>
    public class PdfDocumentTemplate
    {
        /// <summary>
        /// Drawn at the top of each page's client area; the content starts below it.
        /// </summary>
        public PdfPageTemplateElement Top { get; set; }
    }

    /// <summary>
    /// A page: what is drawn on it, below the document's top template.
    /// </summary>
    public class PdfPage
    {
        readonly PdfDocument document;

        internal PdfPage(PdfDocument document)
        {
            this.document = document;
        }

        internal PdfGraphics Graphics { get; } = new PdfGraphics();

        /// <summary>
        /// The page's size inside its margins, in the document's current orientation.
        /// </summary>
        public SizeF GetClientSize()
        {
            SizeF size = document.PageSettings.Size;
            return new SizeF(size.Width - 2 * PdfPageSettings.Margin, size.Height - 2 * PdfPageSettings.Margin);
        }

        /// <summary>
        /// Draws the page into the output document: the top template (clipped to its bounds), then
        /// the content below it, the whole shrunk to the client area if it reaches past it (as when
        /// the orientation changed after the content was laid out).
        /// </summary>
        internal void Render(PdfSharpCore.Pdf.PdfDocument output)
        {
            SizeF size = document.PageSettings.Size;
            SizeF client = GetClientSize();
            PdfPageTemplateElement top = document.Template.Top;
            float topHeight = top?.Height ?? 0;
            float width = Math.Max(top?.Width ?? 0, Graphics.Extent.Width);
            float height = topHeight + Graphics.Extent.Height;
            double scale = Math.Min(1, Math.Min(client.Width / Math.Max(1, width), client.Height / Math.Max(1, height)));

            var page = output.AddPage();
            page.Width = size.Width;
            page.Height = size.Height;
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                gfx.TranslateTransform(PdfPageSettings.Margin, PdfPageSettings.Margin);
                gfx.ScaleTransform(scale);
                if (top != null)
                {
                    gfx.Save();
                    gfx.IntersectClip(new XRect(0, 0, top.Width, top.Height));
                    top.Graphics.Draw(gfx);
                    gfx.Restore();
                }
                gfx.TranslateTransform(0, topHeight);
                Graphics.Draw(gfx);
            }
        }
    }

    /// <summary>
    /// A PDF document.
    /// </summary>
    public class PdfDocument
    {
        // Recorded pages (PdfPage) and pages merged in (PdfSharpCore pages), in page order.
        readonly List<object> pages = new List<object>();
        readonly List<PdfSharpCore.Pdf.PdfDocument> merged = new List<PdfSharpCore.Pdf.PdfDocument>();

        public PdfPageSettings PageSettings { get; } = new PdfPageSettings();

        internal PdfDocumentTemplate Template { get; } = new PdfDocumentTemplate();

        internal PdfPage AddPage()
        {
            var page = new PdfPage(this);
            pages.Add(page);
            return page;
        }

        /// <summary>
        /// Appends the pages of the PDF documents saved in the streams, in the streams' order.
        /// </summary>
        public static void Merge(PdfDocument destination, Stream[] sourceStreams)
        {
            foreach (Stream stream in sourceStreams)
            {
                stream.Position = 0;
                var source = PdfReader.Open(stream, PdfDocumentOpenMode.Import);
                destination.merged.Add(source);
                foreach (var page in source.Pages)
                {
                    destination.pages.Add(page);
                }
            }
        }

        /// <summary>
        /// Writes the document as PDF to the stream, which stays open.
        /// </summary>
        public void Save(Stream stream)
        {
            FontResolver.Install();
            using (var output = new PdfSharpCore.Pdf.PdfDocument())
            {
                foreach (object page in pages)
                {
                    if (page is PdfPage recorded)
                    {
                        recorded.Render(output);
                    }
                    else
                    {
                        output.AddPage((PdfSharpCore.Pdf.PdfPage)page);
                    }
                }
                output.Save(stream, false);
            }
        }

        /// <summary>
        /// Lets the document's pages and merged sources go.
        /// </summary>
        public void Close(bool completely)
        {
            pages.Clear();
            foreach (var source in merged)
            {
                source.Dispose();
            }
            merged.Clear();
        }
    }
}
