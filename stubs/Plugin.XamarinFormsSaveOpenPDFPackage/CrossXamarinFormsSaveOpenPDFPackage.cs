// Stand-in for Plugin.XamarinFormsSaveOpenPDFPackage: saves the PDF as a file in the phone's data
// folder and opens it, which on this phone means PhoneHost prints the file's path.
using System.IO;
using System.Threading.Tasks;
using PhoneHost;

namespace Plugin.XamarinFormsSaveOpenPDFPackage
{
    public static class CrossXamarinFormsSaveOpenPDFPackage
    {
        public static ISaveAndOpenPDF Current { get; } = new SaveAndOpenPDF();
    }

    /// <summary>
    /// How the PDF is opened: in a viewer the user picks.
    /// </summary>
    public enum PDFOpenContext
    {
        AskUser
    }

    /// <summary>
    /// Saves a PDF and opens it.
    /// </summary>
    public interface ISaveAndOpenPDF
    {
        Task SaveAndView(string fileName, string contentType, MemoryStream stream, PDFOpenContext context);
    }

    /// <summary>
    /// Writes the PDF to Phone.DataDirectory/fileName (replacing a file of that name) and shows it.
    /// </summary>
    class SaveAndOpenPDF : ISaveAndOpenPDF
    {
        public async Task SaveAndView(string fileName, string contentType, MemoryStream stream, PDFOpenContext context)
        {
            Directory.CreateDirectory(Phone.DataDirectory);
            var path = Path.Combine(Phone.DataDirectory, fileName);
            var bytes = stream.ToArray();
            using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await file.WriteAsync(bytes, 0, bytes.Length);
            }
            Phone.Print("open " + contentType + " (" + context + "): " + path);
        }
    }
}
