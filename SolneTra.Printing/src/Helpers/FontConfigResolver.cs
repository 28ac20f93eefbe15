using System.Diagnostics;
using System.IO;
using PdfSharp.Fonts;

namespace SolneTra.Printing.Helpers
{
  /// <summary>
  /// PDFsharp 6 finds fonts by itself only under Windows; elsewhere this asks fontconfig
  /// (fc-match) for the installed file nearest to the family the documents name (Verdana).
  /// </summary>
  internal class FontConfigResolver : IFontResolver
  {
    public static void Register()
    {
      if (GlobalFontSettings.FallbackFontResolver == null)
      {
        GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        GlobalFontSettings.FallbackFontResolver = new FontConfigResolver();
      }
    }

    public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
    {
      var pattern = familyName + (bold ? ":bold" : "") + (italic ? ":italic" : "");
      var start = new ProcessStartInfo("fc-match", "-f %{file} \"" + pattern + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
      using (var process = Process.Start(start))
      {
        var file = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return new FontResolverInfo(file);
      }
    }

    public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName);
  }
}
