/*
 * Builds a landscape statement PDF from two Syncfusion data grids on the page: PosGrid for open
 * positions and TransGrid for closed transactions. AddtoCartButton_Clicked exports each grid into
 * its own PDF document, and each export gets its own header handler. It saves both documents to
 * memory streams and passes them to Save, which merges them, closes the modal page and hands the
 * result to a save-and-view plugin. Both header handlers read the report account, the date range
 * and the summary figures from the shared VertexAppManager.Instance.DataBuffer, so that buffer
 * must be filled before an export starts. The open-positions header also downloads a company logo
 * synchronously.
 */
namespace GarmeNix.Views 
{
    #region<Usings>
    using Acr.UserDialogs;
    using MvvmHelpers;
    using MvvmHelpers.Commands;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Plugin.Connectivity;
    using Plugin.Connectivity.Abstractions;
    using Plugin.FirebasePushNotification;
    using Plugin.XamarinFormsSaveOpenPDFPackage;

    using RestSharp;
    using Rg.Plugins.Popup.Services;
    using Syncfusion.Pdf;
    using Syncfusion.Pdf.Graphics;
    using Syncfusion.SfDataGrid.XForms;
    using Syncfusion.SfDataGrid.XForms.Exporting;
    using Syncfusion.SfNumericUpDown.XForms;
    using Syncfusion.SfNumericTextBox.XForms;
    using Syncfusion.SfAutoComplete.XForms;

    using System;
    using System.IO;
    using System.Collections.ObjectModel;
    using System.IO.IsolatedStorage;
    using System.Net;
    using System.Reflection;
    using Syncfusion.Drawing;
    using Syncfusion.SfDataGrid.XForms.Renderers;
    using Syncfusion.Data;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using SQLite;
    using GarmeNix;
    using GarmeNix.Responses;
    using GarmeNix.Models;
    using Syncfusion.Compression;
    using Syncfusion.SfBusyIndicator.XForms;
    using GarmeNix.ViewsModels;
    using Syncfusion.SfPopupLayout.XForms;

    #endregion

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridPage : ContentPage
    {
        /// <summary>
        /// The positions argument is not kept; the grid's data comes from the positions property,
        /// which reads the shared buffer.
        /// </summary>
        public GridPage(ObservableCollection<OpenPosition> positions)
        {
            InitializeComponent();
       }
        public GridPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the shared buffer's own collection on every access, so the page reflects
        /// whatever the buffer holds at that moment.
        /// </summary>
        public ObservableCollection<OpenPosition> positions
        {
            get
            {
                return VertexAppManager.Instance.DataBuffer.StatementPositionsBuffer;
            }
        }
       
        /// <summary>
        /// Runs two independent grid exports in a fixed order: open positions first, then closed
        /// transactions, then the merge in Save.
        /// </summary>
        public void AddtoCartButton_Clicked()
        {

            var pdfExport = new DataGridPdfExportingController();
            // The handler is attached before ExportToPdf because the header event is raised during
            // the export call itself.
            pdfExport.HeaderAndFooterExporting += OpenPos_Header;
            MemoryStream stream = new MemoryStream();
            MemoryStream stream1 = new MemoryStream();
            PdfDocument pdfDoc = pdfExport.ExportToPdf(PosGrid, new DataGridPdfExportOption
            {
                FitAllColumnsInOnePage = true, ExportColumnWidth = true, DefaultRowHeight = 200
            });
            var pdfexport1 = new DataGridPdfExportingController();
            pdfexport1.HeaderAndFooterExporting += ClosedTrans_HeaderAndFooterExporting;
            PdfDocument pdfdoc1 = pdfexport1.ExportToPdf(TransGrid, new DataGridPdfExportOption
            {
                ExportColumnWidth = true, FitAllColumnsInOnePage = true,DefaultRowHeight=200
            });
            // Orientation is set on each exported document after its grid content has already been
            // exported.
            pdfdoc1.PageSettings.Orientation = PdfPageOrientation.Landscape;
            pdfDoc.PageSettings.Orientation = PdfPageOrientation.Landscape;
            // Each document is saved to its stream before it is closed, and the streams themselves
            // stay open so that Save can merge them.
            pdfDoc.Save(stream);
            pdfDoc.Close(true);
            pdfdoc1.Save(stream1);
            pdfdoc1.Close(true);
            Save("Statement_Report.pdf", "application/pdf", stream, stream1);
        }

        /// <summary>
        /// Because this is async void, the caller cannot await it, and an exception thrown after
        /// the first await is not returned to AddtoCartButton_Clicked.
        /// </summary>
        public async void Save(string fileName, string contentType, MemoryStream stream, MemoryStream stream1)
        {
            Stream[] streams = { stream, stream1 };
            PdfDocument finaldoc = new PdfDocument();
            finaldoc.PageSettings.Orientation = PdfPageOrientation.Landscape;
            // Merge appends the source streams in array order, so the open-positions pages come
            // before the closed-transaction pages.
            PdfDocument.Merge(finaldoc, streams);
            MemoryStream stream11 = new MemoryStream();
            finaldoc.Save(stream11);
            // The modal page is popped before the viewer is shown, so the grids are gone by the
            // time the user sees the file.
            await VertexAppManager.Instance.Navigation.PopModalAsync();
            // PDFOpenContext.AskUser lets the user choose how the saved file is opened.
            await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView("Statement_Report.pdf", "application/pdf", stream11, PDFOpenContext.AskUser);
        }

        /// <summary>
        /// Draws a 245-point header for the closed-transactions export: a dark gray band at y 110
        /// sits behind the white account line, and a second band at y 234 sits behind the section
        /// title.
        /// </summary>
        void ClosedTrans_HeaderAndFooterExporting(object sender, PdfHeaderFooterEventArgs e)
        {
            float width = e.PdfPage.GetClientSize().Width;
            PdfPageTemplateElement header = new PdfPageTemplateElement(width, 245);
            PdfFont fc = new PdfStandardFont(PdfFontFamily.Helvetica, 15);
            header.Graphics.DrawRectangle(new PdfPen(PdfBrushes.DarkGray, 20), new RectangleF(13, 110, width, 1));
            PdfFont font11 = new PdfStandardFont(PdfFontFamily.Helvetica, 12);
            header.Graphics.DrawString(string.Format("Name:{0}    Account:{1}     From:{2}     To:{3}",VertexAppManager.Instance.DataBuffer.ReportAccount.FirstName,VertexAppManager.Instance.DataBuffer.ReportAccount.AccountId,VertexAppManager.Instance.DataBuffer.ReportFromDate,VertexAppManager.Instance.DataBuffer.ReportTODate),font11 , PdfBrushes.White, new PointF(5, 104));
            header.Graphics.DrawRectangle(new PdfPen(PdfBrushes.DarkGray, 22), new RectangleF(10, 234, 980, 1));
            // The title is offset 70 points left of the page centre to roughly centre the text; on
            // a page 800 wide it starts at x 330.
            header.Graphics.DrawString("Closed Transaction", fc, PdfBrushes.White, new PointF(width / 2 - 70, 224));
            e.PdfDocumentTemplate.Top = header;
        }



        /// <summary>
        /// WebClient.DownloadData blocks the calling thread until the whole body arrives, and it
        /// throws a WebException when the request fails. The Uri constructor throws on a malformed
        /// address.
        /// </summary>
        private byte[] DownloadPdfStream(string URL)
        {
            WebClient myWebclient = new WebClient();

            System.Uri myuri = new System.Uri(URL);

         

            byte[] pdfdocumnet = myWebclient.DownloadData(myuri);

            return pdfdocumnet;
        }

        /// <summary>
        /// Draws a 400-point header for the open-positions export. It holds, in order, the logo,
        /// the title, the account line, a boxed account summary and the section heading.
        /// </summary>
        void OpenPos_Header(object sender, PdfHeaderFooterEventArgs e)
        {

            float width = e.PdfPage.GetClientSize().Width;
            PdfPageTemplateElement header = new PdfPageTemplateElement(width, 400);
              var assembly = IntrospectionExtensions.GetTypeInfo(typeof(MainPage)).Assembly;
            //Add the image to header.
            byte[] downloadedData = DownloadPdfStream(App.ReadPreferences("CompaniesLogoUrl").TrimEnd('/') + "/" + VertexAppManager.Instance.SelectedServer.CompanyName + ".png");

            MemoryStream stream = new MemoryStream(downloadedData);
            if(downloadedData!=null)
            {
                PdfImage image = PdfImage.FromStream(stream);
                int originalWidth = image.Width;
                int originalHeight = image.Height;
                // The logo is scaled to a height of 90 points. A 300×150 image gives a ratio of
                // 0.6 and a width of 180. A 600×100 image gives 540, which is capped to 250 while
                // the height stays 90, so its proportions change.
                double extendRatio =90.0 / originalHeight;
                float width2 = (float)(originalWidth * extendRatio);
                if (width2 > 250)
                {
                    width2 = 250;
                }
                
                header.Graphics.DrawImage(image, 0, 0, width2, 90);

                //Font type
                Stream fontStream = assembly.GetManifestResourceStream("GarmeNix.Font.calibril.ttf");

                PdfFont font = new PdfTrueTypeFont(fontStream, 12f);

                PdfFont font1 = new PdfTrueTypeFont(fontStream, 15);

                PdfFont bfont = new PdfTrueTypeFont(fontStream, 11, PdfFontStyle.Bold);

             
                    // Create text in the header.
                    var graphics = header.Graphics;
                PdfFont font11 = new PdfStandardFont(PdfFontFamily.Helvetica, 15, PdfFontStyle.Bold);
                PdfStringFormat format = new PdfStringFormat();
                format.Alignment = PdfTextAlignment.Center;
                // The title's x position follows the logo width, so a wider logo pushes the
                // centred title to the right.
                graphics.DrawString("Sample Brokerage", font11, PdfBrushes.Black, new PointF(width2 + 150, 40), format);
                


   
                format.Alignment = PdfTextAlignment.Center;
                // A 20-point-wide gray pen on a 1-point-high rectangle paints a band about 20
                // points tall. The white text drawn at y 102 shows against that band.
                graphics.DrawRectangle(new PdfPen(PdfBrushes.DarkGray, 20), new RectangleF(3, 110, width-10, 1));
                PdfFont font2 = new PdfTrueTypeFont(fontStream, 12f);
                graphics.DrawString(string.Format("Name: {0}    Account: {1}    From:{2}     To:{3}", VertexAppManager.Instance.DataBuffer.ReportAccount.FirstName, VertexAppManager.Instance.DataBuffer.ReportAccount.AccountId, VertexAppManager.Instance.DataBuffer.ReportFromDate, VertexAppManager.Instance.DataBuffer.ReportTODate), font2, PdfBrushes.White, new PointF(5, 102));
                // Outlines the summary area from y 146 to y 313. Alternating gray bands at y 188,
                // 233 and 280 sit behind the white label rows.
                graphics.DrawRectangle(new PdfPen(PdfBrushes.Black, 1), new RectangleF(2, 146, width-3, 167));
                graphics.DrawString("Account Summary", bfont, PdfBrushes.Black, new PointF(width / 2-30, 153));
                graphics.DrawRectangle(new PdfPen(PdfBrushes.DarkGray, 22), new RectangleF(13, 188, width-10, 1));
                graphics.DrawRectangle(new PdfPen(PdfBrushes.DarkGray, 22), new RectangleF(13, 280, width-10, 1));
                graphics.DrawString("Beg. Balance:", font, PdfBrushes.White, new PointF(5, 180));
                // The "#,##0.00" format groups thousands and keeps two decimals, so 1234567.891
                // prints as "1,234,567.89".
                graphics.DrawString(VertexAppManager.Instance.DataBuffer.StatementReportSummary.PrevMargin.ToString("#,##0.00")??"", font, PdfBrushes.White, new PointF(75, 180));
                graphics.DrawString("Margin In/Out:", font, PdfBrushes.Black, new PointF(5, 203));
                graphics.DrawString(VertexAppManager.Instance.DataBuffer.StatementReportSummary.Deposit.ToString("#,##0.00")??"", font, PdfBrushes.Black, new PointF(75, 203));
                graphics.DrawRectangle(new PdfPen(PdfBrushes.DarkGray, 22), new RectangleF(13, 233, width-10, 1));
                graphics.DrawString("Trading P/L:", font, PdfBrushes.White, new PointF(5, 225));
                graphics.DrawString(VertexAppManager.Instance.DataBuffer.StatementReportSummary.TradingPL.ToString("#,##0.00")??"", font, PdfBrushes.White, new PointF(75, 225));
                graphics.DrawString("Comm:", font, PdfBrushes.Black, new PointF(5, 249));
                graphics.DrawString(VertexAppManager.Instance.DataBuffer.StatementReportSummary.Commission.ToString("#,##0.00")??"", font, PdfBrushes.Black, new PointF(75, 249));
                graphics.DrawString("Equity:", font, PdfBrushes.Black, new PointF(275, 249));
                graphics.DrawString(VertexAppManager.Instance.DataBuffer.StatementReportSummary.Equity.ToString("#,##0.00")??"", font, PdfBrushes.Black, new PointF(400, 249));
                // An AccountType of 0 shows a Cash figure at x 175/275. Any other value shows
                // Balance, taken from led, at x 275/400.
                if(VertexAppManager.Instance.DataBuffer.StatementReportSummary.AccountType==0)
                {
                    graphics.DrawString("Cash:", font, PdfBrushes.White, new PointF(175, 180));
                    graphics.DrawString(VertexAppManager.Instance.DataBuffer.StatementReportSummary.Cash.ToString("#,##0.00")??"", font, PdfBrushes.White, new PointF(275, 180));
                }
                else
                {
                    graphics.DrawString("Balance:", font, PdfBrushes.White, new PointF(275, 180));
                    graphics.DrawString(VertexAppManager.Instance.DataBuffer.StatementReportSummary.led.ToString("#,##0.00") ?? "", font, PdfBrushes.White, new PointF(400, 180));
                }
                graphics.DrawString("Flt P/L:", font, PdfBrushes.Black, new PointF(275, 203));
                graphics.DrawString(VertexAppManager.Instance.DataBuffer.StatementReportSummary.FloatingPL.ToString("#,##0.00")??"", font, PdfBrushes.Black, new PointF(400, 203));
                graphics.DrawString("Credit:", font, PdfBrushes.White, new PointF(275, 225));
                graphics.DrawString(VertexAppManager.Instance.DataBuffer.StatementReportSummary.Credit.ToString("#,##0.00")??"", font, PdfBrushes.White, new PointF(400, 225));
                graphics.DrawString("Int:", font, PdfBrushes.White, new PointF(5, 272));
                graphics.DrawString(VertexAppManager.Instance.DataBuffer.StatementReportSummary.Interest.ToString("#,##0.00")??"", font, PdfBrushes.White, new PointF(75, 272));
                // An AccountType of 0 shows assets and holding values. Other types show free
                // margin and used margin, and used margin is read from AccountSummary rather than
                // StatementReportSummary.
                if(VertexAppManager.Instance.DataBuffer.StatementReportSummary.AccountType==0)
                {
                    graphics.DrawString("Assets Value:", font, PdfBrushes.White, new PointF(275, 272));
                    graphics.DrawString(VertexAppManager.Instance.DataBuffer.StatementReportSummary.AssetsValue.ToString("#,##0.00")??"", font, PdfBrushes.White, new PointF(400, 272));
                    graphics.DrawString("Holding value:", font, PdfBrushes.Black, new PointF(5, 295));
                    graphics.DrawString(VertexAppManager.Instance.DataBuffer.StatementReportSummary.HoldingValue.ToString("#,##0.00")??"", font, PdfBrushes.Black, new PointF(75, 295));
                }
                else
                {
                    graphics.DrawString("Free Margin:", font, PdfBrushes.White, new PointF(275, 272));
                    graphics.DrawString(VertexAppManager.Instance.DataBuffer.StatementReportSummary.EffMargin.ToString("#,##0.00")??"", font, PdfBrushes.White, new PointF(400, 272));
                    graphics.DrawString("Used Margin:", font, PdfBrushes.Black, new PointF(5, 295));
                    graphics.DrawString( VertexAppManager.Instance.DataBuffer.AccountSummary.ReqMargin.ToString("#,##0.00")??"", font, PdfBrushes.Black, new PointF(75, 295));
                }
                // The last band at y 389 falls inside the 400-point header and carries the white
                // "Open Positions" heading.
                graphics.DrawRectangle(new PdfPen(PdfBrushes.DarkGray, 22), new RectangleF(10, 389, width, 1));
                graphics.DrawString("Open Positions", font1, PdfBrushes.White, new PointF(width / 2 - 30, 378));

            }


  
            // The header is assigned outside the logo block, so the template is set on every call
            // to this handler.
            e.PdfDocumentTemplate.Top = header;
        }

    }
}
