/*
 * Turns a statement report's open-position records into OpenPosition objects and completes the
 * statement summary that HandleStatementReport stored in DataBuffer.StatementReportSummary, so
 * that summary must be set first. DoAction adds each position's ProfitLoss to the summary's
 * FloatingPL and queues the position onto StatementPositionsBuffer on the main thread. It then
 * derives Equity, EffMargin and AssetsValue from the summary totals. Last, it queues a delayed
 * call to ReportsPage.AddtoCartButton_Clicked behind those adds. The two private handlers draw
 * page headers for Syncfusion grid PDF exports: an open-positions header with an account summary
 * block, and a shorter closed-transactions header.
 */
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.SfDataGrid.XForms.Exporting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using GarmeNix.Responses;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using static Xamarin.Essentials.Permissions;

namespace GarmeNix.ServerMessages
{
    class HandlePosStatementReport : ServerResult
    {
        public System.Threading.Tasks.Task DoActionAsync(List<string> ProcessParameters)
        {
            return null;
        }

        public void DoAction(List<string> ProcessParameters)
        {
            ObservableCollection<OpenPosition> openPositionsList = new ObservableCollection<OpenPosition>();
            string[] positionDetails;
            foreach (string position in ProcessParameters)
            {
                // Fields are separated by the literal string "R,@". The indexes read below are 0
                // Id, 1 Time, 2 Amount, 3 open price, 4 SymbolId, 5 Commission, 6 Interest and 7
                // side. A record with fewer than eight fields throws IndexOutOfRangeException, and
                // the rest of the batch is then not processed.
                positionDetails = position.Split(new[] { "R,@" }, StringSplitOptions.None);
                OpenPosition pos = new OpenPosition();
                pos.Id = Int64.Parse(positionDetails[0]);
                pos.BuySell = Int32.Parse(positionDetails[7]);
                pos.SymbolId = Int64.Parse(positionDetails[4]);

                // Only a side value of exactly 1 is labelled "B"; every other number, including -1
                // and 0, becomes "S".
                if (pos.BuySell == 1)
                    pos.BuySellDesc = "B";
                else
                    pos.BuySellDesc = "S";

                // The price is rounded to as many decimals as the absolute PipLocation, so 4 or -4
                // both keep four decimals, and a value above 28 throws. AwayFromZero turns 1.23445
                // into 1.2345, where banker's rounding would give 1.2344.
                pos.OpenPrice = Math.Round(decimal.Parse(positionDetails[3], NumberStyles.Float),
                    Math.Abs(pos.PosSymbol.PipLocation), MidpointRounding.AwayFromZero);

                pos.Time = positionDetails[1];
                // These decimals are parsed with NumberStyles.Float under the current culture, so
                // the device's decimal separator must match the one in the message;
                // HandlePositionsRequest uses the invariant culture instead.
                pos.Interest = decimal.Parse(positionDetails[6], NumberStyles.Float);
                pos.Commission = decimal.Parse(positionDetails[5], NumberStyles.Float);
                pos.Amount = decimal.Parse(positionDetails[2], NumberStyles.Float);

                var swap = decimal.Parse(positionDetails[2], NumberStyles.Float);

                // The sum starts from the value the summary already holds. Running this handler
                // twice against the same summary therefore counts every position twice.
                VertexAppManager.Instance.DataBuffer.StatementReportSummary.FloatingPL = 
                    VertexAppManager.Instance.DataBuffer.StatementReportSummary.FloatingPL + pos.ProfitLoss;

                // Only the buffer add goes to the main thread; the summary totals below are
                // computed at once and do not wait for these adds. pos is a new local on each
                // pass, so each queued action adds its own position.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    VertexAppManager.Instance.DataBuffer.StatementPositionsBuffer.Add(pos);
                });
            }

            // Equity is led (the balance copied in by HandleStatementReport) plus the accumulated
            // FloatingPL plus Credit. For example, 1000 + (-50) + 100 = 1050.
            VertexAppManager.Instance.DataBuffer.StatementReportSummary.Equity = 
                VertexAppManager.Instance.DataBuffer.StatementReportSummary.led + 
                VertexAppManager.Instance.DataBuffer.StatementReportSummary.FloatingPL +
                VertexAppManager.Instance.DataBuffer.StatementReportSummary.Credit;

            // AccountType picks the EffMargin formula. Type 1 adds the UsedMargin text, parsed
            // with the current culture, to Equity (1050 + 200 = 1250). Type 0 sums PrevMargin,
            // Deposit, TotalTradingPL, Credit and ReqMargin. Any other type leaves EffMargin
            // unchanged.
            if(VertexAppManager.Instance.DataBuffer.StatementReportSummary.AccountType == 1)
            {
                VertexAppManager.Instance.DataBuffer.StatementReportSummary.EffMargin =
                VertexAppManager.Instance.DataBuffer.StatementReportSummary.Equity +
                Decimal.Parse(VertexAppManager.Instance.DataBuffer.StatementReportSummary.UsedMargin);
            } else if(VertexAppManager.Instance.DataBuffer.StatementReportSummary.AccountType == 0)
            {
                VertexAppManager.Instance.DataBuffer.StatementReportSummary.EffMargin =
                VertexAppManager.Instance.DataBuffer.StatementReportSummary.PrevMargin +
                    VertexAppManager.Instance.DataBuffer.StatementReportSummary.Deposit +
                    VertexAppManager.Instance.DataBuffer.StatementReportSummary.TotalTradingPL +
                        VertexAppManager.Instance.DataBuffer.StatementReportSummary.Credit +
                        VertexAppManager.Instance.DataBuffer.StatementReportSummary.ReqMargin;
            }

            // AssetsValue is the same for every account type: PrevMargin + Deposit +
            // TotalTradingPL + FloatingPL, for example 500 + 400 + 93 + (-50) = 943.
            VertexAppManager.Instance.DataBuffer.StatementReportSummary.AssetsValue =
                VertexAppManager.Instance.DataBuffer.StatementReportSummary.PrevMargin +
                    VertexAppManager.Instance.DataBuffer.StatementReportSummary.Deposit +
                    VertexAppManager.Instance.DataBuffer.StatementReportSummary.TotalTradingPL +
                        VertexAppManager.Instance.DataBuffer.StatementReportSummary.FloatingPL;

            // This is queued after every per-position add and then waits 500 ms before calling the
            // reports page. DataBuffer.ReportsPage must be set by then, or the call throws on the
            // main thread.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(500);
                VertexAppManager.Instance.DataBuffer.ReportsPage.AddtoCartButton_Clicked();
            });
        }

        /// <summary>
        /// Builds the open-positions header as a 1000 by 420 template and assigns it to the top of
        /// the document template. All drawing happens only when the embedded icon resource is
        /// found; without it, an empty header of the same height is still assigned. Coordinates are
        /// absolute within the template. Each 1-unit-high rectangle drawn with a 20–22 wide
        /// dark-gray pen becomes a band, and the white text at y 188, 275, 320 and 395 sits on
        /// those bands. Summary values come preformatted from AccountSummary, and a null value is
        /// drawn as empty text.
        /// </summary>
        private void OpenPos_Header(object sender, PdfHeaderFooterEventArgs e)
        {
            float width = e.PdfPage.GetClientSize().Width;

            PdfPageTemplateElement header = new PdfPageTemplateElement(1000, 420);
            var assembly = Assembly.GetExecutingAssembly();
            Stream imageStream = typeof(MainPage).GetTypeInfo().Assembly.GetManifestResourceStream("GarmeNix.Assets.icon.png");
            if (imageStream != null)
            {
                PdfImage image = PdfImage.FromStream(imageStream);
                header.Graphics.DrawImage(image, new PointF(350, 0));

                Stream fontStream = typeof(MainPage).GetTypeInfo().Assembly.GetManifestResourceStream("GarmeNix.Font.calibril.ttf");
                PdfFont font1 = new PdfTrueTypeFont(fontStream, 20);
                PdfFont font2 = new PdfTrueTypeFont(fontStream, 30, PdfFontStyle.Bold);
                PdfFont font3 = new PdfTrueTypeFont(fontStream, 22, PdfFontStyle.Bold);

                //4.Draw Header's text in Different Font
                PdfGraphics g = header.Graphics;
                PdfStringFormat format = new PdfStringFormat();
                format.Alignment = PdfTextAlignment.Center;
                g.DrawString(VertexAppManager.Instance.SelectedServer.CompanyName ?? string.Empty, font2,
                    PdfBrushes.Black, new PointF(450, 150), format);
                RectangleF bounds = new RectangleF(0, 200, 1000, 1);
                g.DrawRectangle(new PdfPen(PdfBrushes.DarkGray, 20), bounds);

                PdfFont font1a = new PdfTrueTypeFont(fontStream, 20, PdfFontStyle.Regular);


                g.DrawString(String.Format("Name: {0}    Account: {1}     From: {2}     To: {3}",
                    VertexAppManager.Instance.DataBuffer.CurrentAccount.FirstName,
                    VertexAppManager.Instance.SelectedAccount,
                    DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
                    DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")), font1,
                           PdfBrushes.White, new PointF(20, 188));


                RectangleF border = new RectangleF(2, 246, 994, 99);
                RectangleF line1 = new RectangleF(13, 288, 971, 1);
                RectangleF line2 = new RectangleF(13, 333, 971, 1);
                g.DrawRectangle(new PdfPen(PdfBrushes.Black, 1), border);
                g.DrawString("Account Summary", font3,
                             PdfBrushes.Black, new PointF(400, 248));
                g.DrawRectangle(new PdfPen(PdfBrushes.DarkGray, 21), line1);
                g.DrawString("Balance:", font1,
                          PdfBrushes.White, new PointF(20, 275));
                g.DrawString(VertexAppManager.Instance.DataBuffer.AccountSummary.FormattedBalance ?? string.Empty,
                    font1, PdfBrushes.White, new PointF(150, 275));

                g.DrawString("Flt P/L:", font1,
                          PdfBrushes.Black, new PointF(20, 298));
                g.DrawString(VertexAppManager.Instance.DataBuffer.AccountSummary.FormattedFloatingPL ?? string.Empty,
                    font1, PdfBrushes.Black, new PointF(150, 298));
                g.DrawRectangle(new PdfPen(PdfBrushes.DarkGray, 21), line2);

                g.DrawString("Equity:", font1,
                          PdfBrushes.White, new PointF(20, 320));
                g.DrawString(VertexAppManager.Instance.DataBuffer.AccountSummary.FormattedEquity ?? string.Empty,
                    font1, PdfBrushes.White, new PointF(150, 320));

                g.DrawString("Free Margin:", font1,
                          PdfBrushes.White, new PointF(350, 275));
                g.DrawString(VertexAppManager.Instance.DataBuffer.AccountSummary.FormattedFreeMargin ?? string.Empty,
                    font1, PdfBrushes.White, new PointF(550, 275));

                g.DrawString("Used Margin:", font1,
                          PdfBrushes.Black, new PointF(350, 298));
                g.DrawString(VertexAppManager.Instance.DataBuffer.AccountSummary.FormattedUsedMargin ?? string.Empty,
                    font1, PdfBrushes.Black, new PointF(550, 298));

                g.DrawString("Comm:", font1,
                          PdfBrushes.White, new PointF(350, 320));
                g.DrawString(VertexAppManager.Instance.DataBuffer.AccountSummary.FormattedCommission ?? string.Empty,
                    font1, PdfBrushes.White, new PointF(550, 320));


                RectangleF line3 = new RectangleF(10, 410, 1000, 1);
                g.DrawRectangle(new PdfPen(PdfBrushes.DarkGray, 22), line3);
                g.DrawString("Open Positions", font1,
                             PdfBrushes.White, new PointF(400, 395));
            }

            e.PdfDocumentTemplate.Top = header;
        }

        /// <summary>
        /// Builds the shorter 1000 by 265 closed-transactions header using the built-in Helvetica
        /// font. As with the open-positions header, it draws only when the icon resource exists. It
        /// scales the logo to 200 by 140 at the top left and places the white name line and the
        /// "Closed Transaction" title over thick gray bands at y 195 and 251.
        /// </summary>
        private void ClosedTrans_HeaderAndFooterExporting(object sender, PdfHeaderFooterEventArgs e)
        {
            float width = e.PdfPage.GetClientSize().Width;

            PdfPageTemplateElement header = new PdfPageTemplateElement(1000, 265);
            var assembly = Assembly.GetExecutingAssembly();
            Stream imageStream = typeof(MainPage).GetTypeInfo().Assembly.GetManifestResourceStream("GarmeNix.Assets.icon.png");
            if (imageStream != null)
            {
                PdfImage image = PdfImage.FromStream(imageStream);
                header.Graphics.DrawImage(image, new PointF(20, 0), new SizeF(200, 140));

                PdfFont font1 = new PdfStandardFont(PdfFontFamily.Helvetica, 20);
                PdfFont font2 = new PdfStandardFont(PdfFontFamily.Helvetica, 30, PdfFontStyle.Bold);

                //4.Draw Header's text in Different Font
                PdfGraphics g = header.Graphics;
                g.DrawString(VertexAppManager.Instance.SelectedServer.CompanyName ?? string.Empty, font2,
                    PdfBrushes.Black, new PointF(20, 150));
                RectangleF bounds = new RectangleF(13, 195, 980, 1);
                g.DrawRectangle(new PdfPen(PdfBrushes.DarkGray, 30), bounds);

                PdfFont font1a = new PdfStandardFont(PdfFontFamily.Helvetica, 20, PdfFontStyle.Regular);

                g.DrawString(String.Format("Name:{0}    Account:{1}     From:{2}     To:{3}",
                    VertexAppManager.Instance.DataBuffer.CurrentAccount.FirstName,
                    VertexAppManager.Instance.SelectedAccount,
                    DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
                    DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")), font1a,
                           PdfBrushes.White, new PointF(20, 183));
                RectangleF line3 = new RectangleF(10, 251, 980, 1);
                g.DrawRectangle(new PdfPen(PdfBrushes.DarkGray, 27), line3);
                g.DrawString("Closed Transaction", font1,
                             PdfBrushes.White, new PointF(370, 240));

            }



            e.PdfDocumentTemplate.Top = header;
           

        }
    }

}
