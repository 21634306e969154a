/*
 * Lists active or archived quotes in a grid, filtered by search text, client, status and year,
 * with amount totals above it. Each filter change calls Recharger, which queries Repo, rebinds the
 * grid and recomputes the totals. The _chargement flag stops those calls while the constructor or
 * Reset_Click sets several filters in a row. Row actions re-read the full quote from Repo before
 * changing its status, archiving it, rendering it or converting it to an invoice. Export writes
 * the loaded list to a semicolon-separated CSV.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SalesGUARD.Models;
using SalesGUARD.Services;

namespace SalesGUARD.Views;

public partial class QuotesView : UserControl, IQuickActions
{
    private readonly MainWindow _main;
    /// <summary>
    /// True when the view lists archived quotes; it goes into the Repo query and reverses what the
    /// Archive button does.
    /// </summary>
    private readonly bool _archives;
    /// <summary>
    /// Holds the last result of Recharger; Export_Click writes exactly this list, so the file
    /// matches what the filters currently show.
    /// </summary>
    private List<Quote> _quotes = new();
    /// <summary>
    /// Starts true so that setting SelectedIndex in the constructor does not run Recharger through
    /// Filter_Changed before every filter has a value.
    /// </summary>
    private bool _chargement = true;

    public QuotesView(MainWindow main, bool archives = false)
    {
        _main = main;
        _archives = archives;
        InitializeComponent();
        TxtTitle.Text = archives ? Loc.T("Q.TitleArch") : Loc.T("Q.Title");

        // A placeholder with Id 0 heads the list; Recharger turns Id 0 into a null client filter.
        var clients = new List<Client> { new() { Id = 0, Name = "Tous les clients" } };
        clients.AddRange(Repo.Clients("", "", "", ""));
        FClient.ItemsSource = clients;
        FClient.SelectedIndex = 0;
        FStatus.ItemsSource = QuoteStatuses.Filters;
        FStatus.SelectedIndex = 0;
        var annees = new List<string> { "Toutes" };
        // Offers "Toutes" followed by the current year and the four years before it.
        annees.AddRange(Enumerable.Range(0, 5).Select(i => (DateTime.Today.Year - i).ToString()));
        FYear.ItemsSource = annees;
        FYear.SelectedIndex = 0;
        _chargement = false;
        Recharger();
    }

    private void Recharger()
    {
        // Becomes null, meaning no client filter, when SelectedValue is not an int or is the
        // placeholder's 0.
        int? clientId = FClient.SelectedValue as int?; if (clientId == 0) clientId = null;
        // "Toutes" does not parse as a number, so it yields a null year filter.
        int? annee = int.TryParse(FYear.SelectedItem as string, out var a) ? a : null;
        _quotes = Repo.Quotes(FSearch.Text, FStatus.SelectedItem as string ?? "Tous", clientId, annee, _archives);
        // Clearing ItemsSource first makes the grid rebind completely to the new list.
        GridQuotes.ItemsSource = null; GridQuotes.ItemsSource = _quotes;

        decimal total = _quotes.Sum(q => q.Total);
        decimal accepte = _quotes.Where(q => q.Status == "Accepté").Sum(q => q.Total);
        decimal refuse = _quotes.Where(q => q.Status == "Refusé").Sum(q => q.Total);
        // Only sent quotes that have not expired count as pending, so expired sent quotes and
        // drafts add to the overall total but to none of the other three figures.
        decimal enAttente = _quotes.Where(q => q.Status == "Envoyé" && !q.Expired).Sum(q => q.Total);
        KpiTotal.Text = Montant(total);
        KpiAccepted.Text = Montant(accepte);
        KpiPending.Text = Montant(enAttente);
        KpiRefused.Text = Montant(refuse);
        int brouillons = _quotes.Count(q => q.Status == "Brouillon");
        // With 12 quotes of which 3 are drafts, this joins 12, the Q.Count text, Q.OfWhichDrafts,
        // 3 and Q.Drafts; the drafts part is left out when there are none.
        TxtSubtitle.Text = _quotes.Count + Loc.T("Q.Count") +
            (brouillons > 0 ? Loc.T("Q.OfWhichDrafts") + brouillons + Loc.T("Q.Drafts") : "");
        BtnArchive.Content = _archives ? Loc.T("CB.Unarchive") : Loc.T("CB.Archive");
        TxtStatus.Text = "";
    }

    /// <summary>
    /// Uses French formatting with grouped thousands, a comma as the decimal separator and two
    /// decimals, then appends the euro sign.
    /// </summary>
    private static string Montant(decimal v) => v.ToString("N2", new System.Globalization.CultureInfo("fr-FR")) + " €";

    private void Filter_Changed(object sender, SelectionChangedEventArgs e) { if (!_chargement) Recharger(); }
    private void Search_Changed(object sender, TextChangedEventArgs e) { if (!_chargement) Recharger(); }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        // Blocks reloads while the four filters are reset, so the list is reloaded once instead of
        // once per control.
        _chargement = true;
        FSearch.Text = "";
        FClient.SelectedIndex = 0;
        FStatus.SelectedIndex = 0;
        FYear.SelectedIndex = 0;
        _chargement = false;
        Recharger();
    }

    private void New_Click(object sender, RoutedEventArgs e) => Ouvrir(new Quote());

    public bool FocusSearch() { FSearch.Focus(); FSearch.SelectAll(); return true; }
    public bool NewItem() { New_Click(this, new RoutedEventArgs()); return true; }
    public bool GoBack() => false;

    private void Grid_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (GridQuotes.SelectedItem is Quote q) Ouvrir(q);
    }

    private void Open_Click(object sender, RoutedEventArgs e)
    {
        if (Selection() is Quote q) Ouvrir(q);
    }

    private void Ouvrir(Quote q)
    {
        // A new quote (Id 0) is passed as it is; otherwise the full record is loaded, falling back
        // to the grid row when Repo returns null.
        var complet = q.Id == 0 ? q : (Repo.GetQuote(q.Id) ?? q);
        // Captures the archive mode so that closing the editor returns to the same list.
        var retour = _archives;
        _main.ShowView(new QuoteEditView(_main, complet, () => _main.ShowView(new QuotesView(_main, retour))));
    }

    private Quote? Selection()
    {
        if (GridQuotes.SelectedItem is Quote q) return q;
        // With no row selected, callers get null and the status line asks for a selection.
        TxtStatus.Text = Loc.T("QCB.SelectQuote");
        return null;
    }

    private void Accept_Click(object sender, RoutedEventArgs e)
    {
        if (Selection() is not Quote q) return;
        // Saves the record read from Repo rather than the grid row, and stops silently if it no
        // longer exists.
        var reel = Repo.GetQuote(q.Id);
        if (reel == null) return;
        reel.Status = "Accepté";
        reel.DecidedAt = DateTime.Today;
        Repo.SaveQuote(reel);
        Recharger();
        TxtStatus.Text = Loc.T("QCB.MarkedAccepted");
    }

    private void Archive_Click(object sender, RoutedEventArgs e)
    {
        if (Selection() is not Quote q) return;
        var reel = Repo.GetQuote(q.Id);
        if (reel == null) return;
        // From the active list this archives the quote; from the archive list it restores it.
        reel.Archived = !_archives;
        Repo.SaveQuote(reel);
        Recharger();
        TxtStatus.Text = _archives ? Loc.T("QCB.BackToList") : Loc.T("Q.QuoteArchived");
    }

    private void Preview_Click(object sender, RoutedEventArgs e)
    {
        if (Selection() is not Quote q) return;
        var complet = Repo.GetQuote(q.Id);
        if (complet == null) return;
        try
        {
            var chemin = QuoteRenderer.WritePreview(Repo.GetCompany(), complet, Loc.I.IsEnglish);
            // UseShellExecute opens the generated file with the application associated with its
            // type.
            Process.Start(new ProcessStartInfo(chemin) { UseShellExecute = true });
            TxtStatus.Text = Loc.T("QCB.PreviewOpened");
        }
        catch (Exception ex) { TxtStatus.Text = Loc.T("QCB.PreviewFailed") + ex.Message; }
    }

    private void Pdf_Click(object sender, RoutedEventArgs e)
    {
        if (Selection() is not Quote q) return;
        var complet = Repo.GetQuote(q.Id);
        if (complet == null) return;
        try
        {
            var chemin = QuoteRenderer.WriteForPrint(Repo.GetCompany(), complet, Loc.I.IsEnglish);
            Process.Start(new ProcessStartInfo(chemin) { UseShellExecute = true });
            TxtStatus.Text = Loc.T("QCB.ExportHint");
        }
        catch (Exception ex) { TxtStatus.Text = Loc.T("QCB.PreviewFailed") + ex.Message; }
    }

    private void ToInvoice_Click(object sender, RoutedEventArgs e)
    {
        if (Selection() is not Quote q) return;
        var complet = Repo.GetQuote(q.Id);
        if (complet == null) return;
        // An existing invoice is checked before the status, so an invoiced quote always gets the
        // already-invoiced message.
        if (complet.InvoiceId.HasValue) { TxtStatus.Text = Loc.T("QCB.AlreadyInvoiced"); return; }
        if (complet.Status != "Accepté") { TxtStatus.Text = Loc.T("QCB.AcceptFirst"); return; }

        // The conversion runs only in the callback, after the user confirms; the message shows the
        // invoice number, or the draft label when the number is empty.
        _main.Confirm(Loc.T("QCB.ConvertTitle"), Loc.T("QCB.ConvertBody"), Loc.T("Q.ToInvoice"), false, () =>
        {
            var facture = Repo.ConvertQuoteToInvoice(complet);
            Recharger();
            TxtStatus.Text = Loc.T("QCB.Converted", facture.Number.Length > 0 ? facture.Number : Loc.T("CB.InvoiceDraft"));
        });
    }

    private void Export_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "CSV (*.csv)|*.csv",
            FileName = "devis-" + DateTime.Today.ToString("yyyy-MM-dd") + ".csv"
        };
        if (dlg.ShowDialog() != true) return;
        try
        {
            var sb = new StringBuilder();
            // Column order matches the array below; amounts use the invariant culture, so they
            // always have a dot and two decimals.
            sb.AppendLine("Numéro;Date;Validité;Client;Objet;Référence;Statut;HT;TVA;TTC");
            foreach (var q in _quotes)
                sb.AppendLine(string.Join(";", new[]
                {
                    Csv(q.Number), q.DateDisplay, q.ValidDisplay, Csv(q.ClientName), Csv(q.Subject), Csv(q.Reference),
                    Csv(q.StatusDisplay),
                    q.SubTotal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                    q.VatAmount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                    q.Total.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
                }));
            // UTF8Encoding(true) writes a byte order mark ahead of the text.
            File.WriteAllText(dlg.FileName, sb.ToString(), new UTF8Encoding(true));
            TxtStatus.Text = "✓ " + _quotes.Count + " ligne(s) exportée(s).";
        }
        catch (Exception ex) { TxtStatus.Text = "Export impossible : " + ex.Message; }
    }

    /// <summary>
    /// Strips semicolons, carriage returns and line feeds so each text field stays in one cell and
    /// each quote on one line; null becomes empty.
    /// </summary>
    private static string Csv(string s) => (s ?? "").Replace(";", ",").Replace("\r", "").Replace("\n", " ");
}
