// Part of the stand-in for Syncfusion's PDF library: tells PdfSharpCore where the fonts' bytes are.
// A TrueType font given as a stream is served from its bytes; a standard font (Helvetica) from a
// sans-serif TrueType file of this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PdfSharpCore.Fonts;

namespace Syncfusion.Pdf
{
    internal sealed class FontResolver : IFontResolver
    {
        static readonly FontResolver instance = new FontResolver();
        static readonly object gate = new object();
        static bool installed;

        static readonly string[] RegularFiles = { "liberationsans-regular.ttf", "dejavusans.ttf", "arial.ttf", "freesans.ttf", "notosans-regular.ttf" };
        static readonly string[] BoldFiles = { "liberationsans-bold.ttf", "dejavusans-bold.ttf", "arialbd.ttf", "freesansbold.ttf", "notosans-bold.ttf" };

        readonly Dictionary<string, byte[]> faces = new Dictionary<string, byte[]>();
        List<string> systemFiles;

        public string DefaultFontName => "Helvetica";

        /// <summary>
        /// Makes this PdfSharpCore's font resolver (once, before any font is made).
        /// </summary>
        internal static void Install()
        {
            lock (gate)
            {
                if (!installed)
                {
                    GlobalFontSettings.FontResolver = instance;
                    installed = true;
                }
            }
        }

        /// <summary>
        /// Keeps a font file's bytes; returns the family name it is known by.
        /// </summary>
        internal static string Register(byte[] fontBytes)
        {
            string name;
            using (var sha = SHA256.Create())
            {
                name = "ttf-" + BitConverter.ToString(sha.ComputeHash(fontBytes)).Replace("-", string.Empty).Substring(0, 16);
            }
            lock (gate)
            {
                instance.faces[name] = fontBytes;
            }
            return name;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            lock (gate)
            {
                if (faces.ContainsKey(familyName))
                {
                    return new FontResolverInfo(familyName, isBold, isItalic);
                }
                string bold = isBold ? FindSystemFile(BoldFiles, true) : null;
                string file = bold ?? FindSystemFile(RegularFiles, false);
                if (file == null)
                {
                    throw new InvalidOperationException("No TrueType font was found on this machine to draw the PDF font " + familyName + ".");
                }
                return new FontResolverInfo(file, isBold && bold == null, isItalic);
            }
        }

        public byte[] GetFont(string faceName)
        {
            lock (gate)
            {
                if (!faces.TryGetValue(faceName, out byte[] bytes))
                {
                    bytes = File.ReadAllBytes(faceName);
                    faces[faceName] = bytes;
                }
                return bytes;
            }
        }

        /// <summary>
        /// The first of the preferred files found in the usual font folders, else (for a regular
        /// face) any plain sans-serif TrueType file, else any TrueType file.
        /// </summary>
        string FindSystemFile(string[] preferred, bool bold)
        {
            if (systemFiles == null)
            {
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                string windows = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
                systemFiles = new[] { "/usr/share/fonts", "/usr/local/share/fonts", Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts"), windows, "/Library/Fonts", "/System/Library/Fonts" }
                    .Where(dir => !string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                    .SelectMany(dir => Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
                    .Where(file => file.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(file => file, StringComparer.Ordinal)
                    .ToList();
            }
            foreach (string name in preferred)
            {
                string match = systemFiles.FirstOrDefault(file => string.Equals(Path.GetFileName(file), name, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                {
                    return match;
                }
            }
            if (bold)
            {
                return null;
            }
            string[] notPlain = { "bold", "italic", "oblique", "mono", "condensed", "light", "serif" };
            return systemFiles.FirstOrDefault(file =>
                       {
                           string name = Path.GetFileName(file).ToLowerInvariant();
                           return name.Contains("sans") && !notPlain.Any(name.Replace("sans", string.Empty).Contains);
                       })
                   ?? systemFiles.FirstOrDefault();
        }
    }
}
