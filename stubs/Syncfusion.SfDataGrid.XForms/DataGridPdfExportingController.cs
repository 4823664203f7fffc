// Stand-in for Syncfusion's DataGrid PDF export (Syncfusion.SfDataGrid.XForms.Exporting): writes a
// grid's header row and item rows as a table into a Syncfusion.Pdf.PdfDocument, page after page,
// raising HeaderAndFooterExporting for each page so the caller can set the page's top template.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.SfDataGrid.XForms.Exporting
{
    /// <summary>
    /// How a grid is exported.
    /// </summary>
    public class DataGridPdfExportOption
    {
        /// <summary>
        /// The height of each row, in points (before FitAllColumnsInOnePage scales the table).
        /// </summary>
        public double DefaultRowHeight { get; set; } = 30;

        /// <summary>
        /// Whether columns keep their grid Width (100 points where none is set); else they share
        /// the page's width equally.
        /// </summary>
        public bool ExportColumnWidth { get; set; } = true;

        /// <summary>
        /// Whether a table wider than the page is scaled down to the page's width.
        /// </summary>
        public bool FitAllColumnsInOnePage { get; set; }
    }

    /// <summary>
    /// The page being exported and the document's templates, for the page's header and footer.
    /// </summary>
    public class PdfHeaderFooterEventArgs : EventArgs
    {
        internal PdfHeaderFooterEventArgs(PdfPage pdfPage, PdfDocumentTemplate pdfDocumentTemplate)
        {
            PdfPage = pdfPage;
            PdfDocumentTemplate = pdfDocumentTemplate;
        }

        public PdfPage PdfPage { get; }

        public PdfDocumentTemplate PdfDocumentTemplate { get; }
    }

    /// <summary>
    /// Exports an SfDataGrid to a PDF document.
    /// </summary>
    public class DataGridPdfExportingController
    {
        const float DefaultColumnWidth = 100;
        const float FontSize = 12;

        public event EventHandler<PdfHeaderFooterEventArgs> HeaderAndFooterExporting;

        /// <summary>
        /// A document with the grid's header row and then each item of its ItemsSource as a row,
        /// repeating the header row on each page.
        /// </summary>
        public PdfDocument ExportToPdf(SfDataGrid dataGrid, DataGridPdfExportOption option)
        {
            var document = new PdfDocument();
            List<GridColumn> columns = dataGrid.Columns.ToList();
            List<object> items = (dataGrid.ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();

            PdfPage page = document.AddPage();
            float pageWidth = page.GetClientSize().Width;
            float[] widths = columns
                .Select(column => option.ExportColumnWidth
                    ? (double.IsNaN(column.Width) ? DefaultColumnWidth : (float)column.Width)
                    : pageWidth / Math.Max(1, columns.Count))
                .ToArray();
            float total = widths.Sum();
            float scale = option.FitAllColumnsInOnePage && total > pageWidth ? pageWidth / total : 1;
            float rowHeight = (float)option.DefaultRowHeight * scale;
            var font = new PdfStandardFont(PdfFontFamily.Helvetica, FontSize * scale);
            var bold = new PdfStandardFont(PdfFontFamily.Helvetica, FontSize * scale, PdfFontStyle.Bold);
            var pen = new PdfPen(PdfBrushes.DarkGray, 0.5f);

            int next = 0;
            while (true)
            {
                HeaderAndFooterExporting?.Invoke(this, new PdfHeaderFooterEventArgs(page, document.Template));
                float available = page.GetClientSize().Height - (document.Template.Top?.Height ?? 0);
                DrawRow(page.Graphics, columns.Select(column => column.HeaderText).ToList(), widths, scale, 0, rowHeight, bold, pen);
                float y = rowHeight;
                bool placed = false;
                while (next < items.Count && (!placed || y + rowHeight <= available))
                {
                    object item = items[next];
                    DrawRow(page.Graphics, columns.Select(column => column.GetCellText(item)).ToList(), widths, scale, y, rowHeight, font, pen);
                    y += rowHeight;
                    next++;
                    placed = true;
                }
                if (next >= items.Count)
                {
                    return document;
                }
                page = document.AddPage();
            }
        }

        /// <summary>
        /// Draws one row of cells: each cell's outline and its text, cut to the cell's width.
        /// </summary>
        static void DrawRow(PdfGraphics graphics, List<string> texts, float[] widths, float scale, float y, float height, PdfFont font, PdfPen pen)
        {
            float x = 0;
            for (int i = 0; i < texts.Count; i++)
            {
                float width = widths[i] * scale;
                graphics.DrawRectangle(pen, new RectangleF(x, y, width, height));
                string text = texts[i] ?? string.Empty;
                int fits = Math.Max(1, (int)((width - 4 * scale) / (font.Size * 0.55f)));
                if (text.Length > fits)
                {
                    text = text.Substring(0, fits);
                }
                graphics.DrawString(text, font, PdfBrushes.Black, new PointF(x + 2 * scale, y + (height - font.Size) / 2));
                x += width;
            }
        }
    }
}
