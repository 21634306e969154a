using System.Diagnostics;
using System.IO;
using System.Text;

namespace SalesGUARD.Pdf;

/// <summary>
/// Export PDF direct : le document HTML est imprimé par un navigateur de la famille Chromium
/// installé sur le poste (Edge, Chrome ou Chromium), sans interface, avec --print-to-pdf.
/// </summary>
public static class PdfExporter
{
    /// <summary>
    /// Convertit un document HTML complet en fichier PDF. Lève une exception dont le message peut
    /// être montré tel quel quand aucun navigateur n'est trouvé ou qu'aucun PDF n'a été écrit.
    /// </summary>
    public static async Task ExportAsync(string html, string pdfPath)
    {
        string cible = Path.GetFullPath(pdfPath);
        Directory.CreateDirectory(Path.GetDirectoryName(cible)!);
        string navigateur = TrouverNavigateur()
            ?? throw new InvalidOperationException("aucun navigateur Edge, Chrome ou Chromium trouvé");

        // Fichier source et profil jetable propres à cet export.
        string travail = Path.Combine(Path.GetTempPath(), "salesguard-pdf-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(travail);
        string source = Path.Combine(travail, "document.html");
        File.WriteAllText(source, html, new UTF8Encoding(true));
        if (File.Exists(cible)) File.Delete(cible);

        try
        {
            var psi = new ProcessStartInfo(navigateur)
            {
                UseShellExecute = false, CreateNoWindow = true,
                RedirectStandardOutput = true, RedirectStandardError = true
            };
            foreach (var a in new[] { "--headless", "--disable-gpu", "--no-first-run", "--no-pdf-header-footer",
                                      "--user-data-dir=" + Path.Combine(travail, "profil"), "--print-to-pdf=" + cible })
                psi.ArgumentList.Add(a);
            // Chromium refuse de démarrer en root sous Linux sans cette option.
            if (!OperatingSystem.IsWindows() && Environment.UserName == "root") psi.ArgumentList.Add("--no-sandbox");
            psi.ArgumentList.Add(new Uri(source).AbsoluteUri);

            using var p = Process.Start(psi) ?? throw new InvalidOperationException("navigateur non démarré");
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // Attente asynchrone : le fil de l'interface reste libre pendant l'impression.
            using var delai = new CancellationTokenSource(TimeSpan.FromSeconds(90));
            try { await p.WaitForExitAsync(delai.Token); }
            catch (OperationCanceledException) { try { p.Kill(true); } catch { } }
        }
        finally
        {
            try { Directory.Delete(travail, true); } catch { }
        }

        if (!File.Exists(cible) || new FileInfo(cible).Length == 0)
            throw new IOException("le navigateur n'a produit aucun PDF");
    }

    /// <summary>Edge puis Chrome aux emplacements habituels de Windows ; ailleurs, le PATH.</summary>
    private static string? TrouverNavigateur()
    {
        if (OperatingSystem.IsWindows())
        {
            string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string pf86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return new[]
            {
                Path.Combine(pf86, @"Microsoft\Edge\Application\msedge.exe"),
                Path.Combine(pf, @"Microsoft\Edge\Application\msedge.exe"),
                Path.Combine(pf, @"Google\Chrome\Application\chrome.exe"),
                Path.Combine(pf86, @"Google\Chrome\Application\chrome.exe"),
                Path.Combine(local, @"Google\Chrome\Application\chrome.exe"),
            }.FirstOrDefault(File.Exists);
        }
        var dossiers = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator);
        return new[] { "chromium", "chromium-browser", "google-chrome" }
            .SelectMany(n => dossiers.Select(d => Path.Combine(d, n)))
            .FirstOrDefault(File.Exists);
    }
}
