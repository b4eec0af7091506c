// A stand-in for QuestPDF written for this program: only what LaporanPdfService calls, rendering with PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace QuestPDF.Elements;

// Maps any font family to a TrueType file on the machine: the family itself when it is a known
// one (e.g. Segoe UI on Windows), otherwise the first sans font found (Liberation or DejaVu on
// Linux). It is installed on first use unless the program has set a font resolver of its own.
internal sealed class SystemFontResolver : IFontResolver
{
    private static readonly object Gate = new();

    // Regular and bold file names per family, in order of preference as a fallback.
    private static readonly (string Family, string Regular, string Bold)[] Faces =
    {
        ("Segoe UI", "segoeui.ttf", "segoeuib.ttf"),
        ("Arial", "arial.ttf", "arialbd.ttf"),
        ("Liberation Sans", "LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf"),
        ("DejaVu Sans", "DejaVuSans.ttf", "DejaVuSans-Bold.ttf"),
    };

    private readonly Dictionary<string, string> _files = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, byte[]> _data = new();

    private SystemFontResolver()
    {
        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        foreach (string folder in new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts",
            "/usr/local/share/fonts", Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts") })
        {
            try
            {
                if (folder.Length > 0 && Directory.Exists(folder))
                    foreach (string file in Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories))
                        if (!_files.ContainsKey(Path.GetFileName(file)))
                            _files[Path.GetFileName(file)] = file;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
        }
    }

    // Installs a resolver once; PDFsharp's failsafe one when no known font file exists.
    public static void EnsureInstalled()
    {
        lock (Gate)
        {
            if (GlobalFontSettings.FontResolver != null) return;
            var resolver = new SystemFontResolver();
            GlobalFontSettings.FontResolver = resolver.ResolveTypeface("", false, false) != null
                ? resolver
                : new PdfSharp.Snippets.Font.FailsafeFontResolver();
        }
    }

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
    {
        var faces = Faces.Where(f => f.Family.Equals(familyName, StringComparison.OrdinalIgnoreCase)).Concat(Faces).ToList();
        // A real bold face first; a regular face with simulated bold only when no bold file exists.
        foreach (var face in faces)
            if (_files.TryGetValue(bold ? face.Bold : face.Regular, out string? path))
                return new FontResolverInfo(path);
        foreach (var face in faces)
            if (_files.TryGetValue(face.Regular, out string? path))
                return new FontResolverInfo(path, bold, false);
        return null;
    }

    // The face name is the file path chosen by ResolveTypeface.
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
