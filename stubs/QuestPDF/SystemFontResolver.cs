// A stand-in for QuestPDF written for this program: only what LaporanPdfService calls, rendering with PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Fonts;

namespace QuestPDF.Elements
{
    /// <summary>
    /// Maps any font family to a TrueType file installed on the machine: the family itself when
    /// it is a known one (e.g. Segoe UI on Windows), otherwise the first sans font found. It is
    /// installed on first use unless the program has set a PDFsharp font resolver of its own.
    /// </summary>
    internal sealed class SystemFontResolver : IFontResolver
    {
        private static readonly object Gate = new object();

        // Regular and bold file names per family, lower case.
        private static readonly Dictionary<string, string[]> Known = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["Segoe UI"] = new[] { "segoeui.ttf", "segoeuib.ttf" },
            ["Arial"] = new[] { "arial.ttf", "arialbd.ttf" },
            ["Liberation Sans"] = new[] { "liberationsans-regular.ttf", "liberationsans-bold.ttf" },
            ["DejaVu Sans"] = new[] { "dejavusans.ttf", "dejavusans-bold.ttf" },
        };

        private static readonly string[] Fallbacks = { "Segoe UI", "Arial", "Liberation Sans", "DejaVu Sans" };

        private readonly Dictionary<string, string> _files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, byte[]> _data = new Dictionary<string, byte[]>();

        private SystemFontResolver()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var folders = new[]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
                "/usr/share/fonts", "/usr/local/share/fonts",
                Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts"),
            };
            foreach (string folder in folders)
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) continue;
                try
                {
                    foreach (string file in Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories))
                        if (!_files.ContainsKey(Path.GetFileName(file)))
                            _files[Path.GetFileName(file)] = file;
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>Installs a resolver once; PDFsharp's failsafe one when no usable font file exists.</summary>
        public static void EnsureInstalled()
        {
            lock (Gate)
            {
                if (GlobalFontSettings.FontResolver != null) return;
                var resolver = new SystemFontResolver();
                GlobalFontSettings.FontResolver = resolver.ResolveTypeface("Arial", false, false) != null
                    ? resolver
                    : new PdfSharp.Snippets.Font.FailsafeFontResolver();
            }
        }

        public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var families = new List<string>();
            if (Known.ContainsKey(familyName)) families.Add(familyName);
            families.AddRange(Fallbacks);
            // A real bold face first; a regular face with simulated bold only when none exists.
            foreach (string family in families)
                if (_files.TryGetValue(Known[family][bold ? 1 : 0], out string? path))
                    return new FontResolverInfo(path);
            foreach (string family in families)
                if (_files.TryGetValue(Known[family][0], out string? path))
                    return new FontResolverInfo(path, bold, false);
            return null;
        }

        /// <summary>The face name is the file path chosen by ResolveTypeface.</summary>
        public byte[]? GetFont(string faceName)
        {
            lock (Gate)
            {
                if (!_data.TryGetValue(faceName, out var bytes))
                    _data[faceName] = bytes = File.ReadAllBytes(faceName);
                return bytes;
            }
        }
    }
}
