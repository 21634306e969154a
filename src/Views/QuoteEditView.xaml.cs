/*
 * Edits one Quote object in place inside a WPF user control. The constructor loads the company,
 * client and status lists, gives a new quote (Id 0) its defaults, copies the quote into the
 * controls through Charger, then builds the checkbox catalogue and the totals. Lines live directly
 * in _quote.Lines, and the grid is rebound after every change so the totals follow. Every action
 * button first commits the grid edit and runs Saisir, which validates the form and writes the
 * control values back into _quote; only then does it save, emit, preview, export or mail. Preview,
 * PDF and mail stamp an unnumbered quote with the company's next number plus a draft suffix, and
 * clear it again in a finally block.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SalesGUARD.Models;
using SalesGUARD.Pdf;
using SalesGUARD.Services;

namespace SalesGUARD.Views;

/// <summary>Édition d'un devis : client, lignes, montants, statut, puis PDF.</summary>
public partial class QuoteEditView : UserControl
{
    /// <summary>
    /// Host window, used only to show the confirmation dialogs before emitting and deleting.
    /// </summary>
    private readonly MainWindow _main;
    private readonly Quote _quote;
    /// <summary>
    /// Callback run to leave this view, both from Back and after a confirmed delete.
    /// </summary>
    private readonly Action _onDone;
    private readonly Company _company;
    /// <summary>
    /// True only while the constructor fills the controls, so the client, date and status handlers
    /// do not overwrite the stored address, validity or decision date.
    /// </summary>
    private bool _chargement;

    public QuoteEditView(MainWindow main, Quote quote, Action onDone)
    {
        _main = main;
        _quote = quote;
        _onDone = onDone;
        InitializeComponent();
        _company = Repo.GetCompany();

        // Raised before any item source or selection is set, because those assignments can fire
        // SelectionChanged.
        _chargement = true;
        FClient.ItemsSource = Repo.Clients("", "", "", "");
        FStatus.ItemsSource = QuoteStatuses.All;

        // A new quote takes the company's currency and VAT rate and is valid for 30 days from
        // today.
        if (quote.Id == 0)
        {
            quote.Currency = _company.Currency;
            quote.VatRate = _company.VatRate;
            quote.ValidUntil = DateTime.Today.AddDays(30);
        }

        Charger();
        _chargement = false;

        // Runs after the flag is cleared; Recalculer reads the VAT text that Charger has just
        // written.
        ChargerCatalogue();
        Recalculer();
    }

    private void Charger()
    {
        var q = _quote;
        // Title is the "new" label for Id 0, the prefix plus the number once numbered, and
        // otherwise the draft label.
        TxtTitle.Text = q.Id == 0 ? Loc.T("Q.New")
            : q.Number.Length > 0 ? Loc.T("Q.NumPrefix") + q.Number : Loc.T("Q.Draft");

        if (q.ClientId.HasValue) FClient.SelectedValue = q.ClientId.Value;
        FReference.Text = q.Reference;
        FDate.SelectedDate = q.Date;
        FValidUntil.SelectedDate = q.ValidUntil;
        // Written in invariant culture so Recalculer can parse it back; for example, 5.5 shows as
        // "5.5".
        FVatRate.Text = q.VatRate.ToString(CultureInfo.InvariantCulture);
        FClientAddress.Text = q.ClientAddress;
        FClientVat.Text = q.ClientVat;
        FNotes.Text = q.Notes;
        FStatus.SelectedItem = q.Status;
        FDecidedAt.SelectedDate = q.DecidedAt;
        FArchived.IsChecked = q.Archived;

        TxtNumber.Text = q.Number.Length > 0 ? q.Number : Loc.T("QCB.OnIssue");
        // Assigning the same list reference again would not count as a change, so the source is
        // cleared first to make the grid re-read the lines.
        GridLines.ItemsSource = null;
        GridLines.ItemsSource = q.Lines;
        BtnDelete.Visibility = q.Id == 0 ? Visibility.Collapsed : Visibility.Visible;
        MajBadge();
    }

    private void MajBadge()
    {
        TxtBadge.Text = _quote.StatusDisplay;
        // Expiry is checked first, so a sent quote that has expired still shows the danger brush.
        var cle = _quote.Expired ? "BrushDanger"
            : _quote.Status == "Accepté" ? "BrushOk"
            : _quote.Status == "Refusé" ? "BrushTextMuted"
            : _quote.Status == "Envoyé" ? "BrushAccent" : "BrushTextMuted";
        TxtBadge.Foreground = (System.Windows.Media.Brush)FindResource(cle);
        // Emitting is only offered while the status is "Brouillon".
        BtnEmit.IsEnabled = _quote is { Status: "Brouillon" };
    }

    /// <summary>Ligne de catalogue avec sa case à cocher — charge plusieurs lignes d'un coup.</summary>
    private class CatalogItem : System.ComponentModel.INotifyPropertyChanged
    {
        public string Label { get; set; } = "";
        public string Info { get; set; } = "";
        public decimal Price { get; set; }
        private bool _checked;

        public bool Checked
        {
            get => _checked;
            set
            {
                _checked = value;
                PropertyChanged?.Invoke(this,
                    new System.ComponentModel.PropertyChangedEventArgs(nameof(Checked)));
            }
        }

        /// <summary>
        /// Zero or negative prices show the free label; other prices are rounded to whole units
        /// with French grouping, so 1234.56 shows as "1 235 €".
        /// </summary>
        public string PriceDisplay =>
            Price <= 0 ? Loc.T("QCB.Free")
                       : Price.ToString("N0", new System.Globalization.CultureInfo("fr-FR")) + " €";

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    }

    private void ChargerCatalogue()
    {
        // Products are sorted by name, ignoring case, in the current culture and wrapped in fresh
        // items, so ticks are never stored.
        ListCatalogue.ItemsSource = Repo.Products()
            .OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
            .Select(p => new CatalogItem { Label = p.Name, Info = p.Info, Price = p.Price })
            .ToList();
    }

    private void AddChecked_Click(object sender, RoutedEventArgs e)
    {
        // Returns quietly if the catalogue has not been bound yet.
        if (ListCatalogue.ItemsSource is not System.Collections.Generic.IEnumerable<CatalogItem> items) return;
        var chosen = items.Where(i => i.Checked).ToList();
        if (chosen.Count == 0) { Statut(Loc.T("QCB.TickSomething"), true); return; }

        foreach (var i in chosen)
        {
            // Champ descriptif de la fiche s'il n'y a pas de prix à facturer
            string libelle = i.Price <= 0 && !string.IsNullOrWhiteSpace(i.Info) ? i.Info : i.Label;
            // Each ticked product becomes one line at quantity 1 and its catalogue price; adding
            // the same product twice gives two lines.
            _quote.Lines.Add(new QuoteLine { Label = libelle, Quantity = 1, UnitPrice = i.Price });
            // Unticked so the next click does not add the same products again.
            i.Checked = false;
        }
        RafraichirLignes();
    }

    private void Client_Changed(object sender, SelectionChangedEventArgs e)
    {
        // The null check covers SelectionChanged firing while the XAML is still being built,
        // before the address box exists.
        if (_chargement || FClientAddress is null) return;
        if (FClient.SelectedItem is not Client c) return;
        // Only empty fields are filled, so text typed by hand is kept; blank address parts are
        // dropped, and a postcode without a city becomes just the postcode.
        if (FClientAddress.Text.Trim().Length == 0)
            FClientAddress.Text = string.Join("\n", new[] { c.Address, $"{c.PostalCode} {c.City}".Trim(), c.Country }
                .Where(x => !string.IsNullOrWhiteSpace(x)));
        if (FClientVat.Text.Trim().Length == 0) FClientVat.Text = c.Vat;
    }

    private void AddLine_Click(object sender, RoutedEventArgs e)
    {
        // Blank lines are allowed; Saisir ignores them when it checks for content but does not
        // remove them.
        _quote.Lines.Add(new QuoteLine { Label = "", Quantity = 1, UnitPrice = 0 });
        RafraichirLignes();
    }

    private void RemoveLine_Click(object sender, RoutedEventArgs e)
    {
        if (GridLines.SelectedItem is not QuoteLine l) { Statut(Loc.T("QCB.SelectLine"), true); return; }
        _quote.Lines.Remove(l);
        RafraichirLignes();
    }

    /// <summary>
    /// Rebinds the grid to the same list and refreshes the totals; used after every change to the
    /// lines.
    /// </summary>
    private void RafraichirLignes()
    {
        GridLines.ItemsSource = null;
        GridLines.ItemsSource = _quote.Lines;
        Recalculer();
    }

    private void Line_Edited(object? sender, DataGridCellEditEndingEventArgs e)
    {
        // Laisser la grille valider la cellule avant de recalculer
        Dispatcher.BeginInvoke(new Action(RafraichirLignes));
    }

    private void Totaux_Changed(object sender, RoutedEventArgs e) => Recalculer();

    private void Recalculer()
    {
        // A comma is accepted as the decimal mark, so "5,5" gives 5.5; text that does not parse,
        // or a negative rate, keeps the previous rate. This writes _quote.VatRate directly, before
        // any save.
        _quote.VatRate = double.TryParse((FVatRate.Text ?? "").Replace(',', '.'),
            NumberStyles.Any, CultureInfo.InvariantCulture, out var tva) && tva >= 0
            ? tva : _quote.VatRate;

        // Amounts are always shown in French format with a euro sign, whatever _quote.Currency
        // holds.
        var fr = new CultureInfo("fr-FR");
        TxtHt.Text = _quote.SubTotal.ToString("N2", fr) + " €";
        // The rate drops trailing zeros, so 20 shows as "TVA 20 %" and 5.5 as "TVA 5,5 %".
        TxtTvaLabel.Text = "TVA " + _quote.VatRate.ToString("0.##", fr) + " %";
        TxtTva.Text = _quote.VatAmount.ToString("N2", fr) + " €";
        TxtTtc.Text = _quote.Total.ToString("N2", fr) + " €";
    }

    private void Date_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (_chargement || FValidUntil is null) return;
        if (FDate.SelectedDate is null) return;
        // Validité par défaut +30 jours quand on bouge la date d'émission
        if (FValidUntil.SelectedDate is null || FValidUntil.SelectedDate <= FDate.SelectedDate)
            FValidUntil.SelectedDate = FDate.SelectedDate.Value.AddDays(30);
    }

    private void Status_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (_chargement || FDecidedAt is null) return;
        // Today's date is filled in only when the status becomes accepted or refused and no
        // decision date is set yet.
        if (FStatus.SelectedItem is "Accepté" or "Refusé" && FDecidedAt.SelectedDate is null)
            FDecidedAt.SelectedDate = DateTime.Today;
    }

    /// <summary>
    /// Returns false with a status message when no client is chosen or no line has a label.
    /// Otherwise it copies the controls into _quote, falling back to today for the date, date plus
    /// 30 days for validity and "Brouillon" for the status.
    /// </summary>
    private bool Saisir()
    {
        if (FClient.SelectedItem is not Client c) { Statut(Loc.T("QCB.ChooseClient"), true); return false; }
        if (_quote.Lines.Count(l => !string.IsNullOrWhiteSpace(l.Label)) == 0)
            { Statut(Loc.T("QCB.AddLine"), true); return false; }

        _quote.ClientId = c.Id;
        _quote.ClientName = c.Name;
        _quote.ClientAddress = FClientAddress.Text.Trim();
        _quote.ClientVat = FClientVat.Text.Trim();
        _quote.Reference = FReference.Text.Trim();
        _quote.Notes = FNotes.Text.Trim();
        _quote.Date = FDate.SelectedDate ?? DateTime.Today;
        _quote.ValidUntil = FValidUntil.SelectedDate ?? _quote.Date.AddDays(30);
        _quote.Status = FStatus.SelectedItem as string ?? "Brouillon";
        _quote.DecidedAt = FDecidedAt.SelectedDate;
        _quote.Archived = FArchived.IsChecked == true;
        Recalculer();
        return true;
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // Pushes any cell still being edited into its QuoteLine before Saisir reads the lines.
        GridLines.CommitEdit(DataGridEditingUnit.Row, true);
        if (!Saisir()) return;
        try
        {
            Repo.SaveQuote(_quote);
            // Reloads the controls so the title, number and Delete button reflect whatever
            // SaveQuote changed on _quote.
            Charger();
            Statut(Loc.T("QCB.Saved"), false);
        }
        catch (Exception ex) { Statut("✕ " + ex.Message, true); }
    }

    private void Emit_Click(object sender, RoutedEventArgs e)
    {
        GridLines.CommitEdit(DataGridEditingUnit.Row, true);
        if (!Saisir()) return;
        // Emission runs only inside the confirmation callback; cancelling leaves the quote as
        // Saisir filled it.
        _main.Confirm(Loc.T("QCB.EmitTitle"), Loc.T("QCB.EmitBody"), Loc.T("Q.Send"), false, () =>
        {
            try
            {
                // The returned number is shown in the message, and Charger then shows it in the
                // title and number field.
                var number = Repo.EmitQuote(_quote);
                Charger();
                Statut(Loc.T("QCB.Emitted", number), false);
            }
            catch (Exception ex) { Statut("✕ " + ex.Message, true); }
        });
    }

    private void Preview_Click(object sender, RoutedEventArgs e)
    {
        GridLines.CommitEdit(DataGridEditingUnit.Row, true);
        if (!Saisir()) return;

        // Un aperçu ne consomme jamais de numéro : un brouillon n'en porte pas
        var doc = _quote;
        bool numeroTemporaire = doc.Number.Length == 0;
        if (numeroTemporaire) doc.Number = _company.NextQuoteNumber + " (brouillon)";

        try
        {
            string path = QuoteRenderer.WritePreview(_company, doc, Loc.I.IsEnglish);
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            Statut(Loc.T("QCB.PreviewOpened"), false);
        }
        catch (Exception ex)
        {
            Statut(Loc.T("QCB.PreviewFailed") + ex.Message, true);
        }
        finally
        {
            // Cleared even after a failure, so the temporary draft number never stays on the
            // quote.
            if (numeroTemporaire) doc.Number = "";
        }
    }

    private async void Pdf_Click(object sender, RoutedEventArgs e)
    {
        GridLines.CommitEdit(DataGridEditingUnit.Row, true);
        if (!Saisir()) return;

        var doc = _quote;
        bool numeroTemporaire = doc.Number.Length == 0;
        if (numeroTemporaire) doc.Number = _company.NextQuoteNumber + " (brouillon)";

        try
        {
            // The draft suffix becomes part of the file name, so "N (brouillon)" suggests
            // "N-brouillon.pdf".
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                FileName = (doc.Number.Length > 0
                    ? doc.Number.Replace(" (brouillon)", "-brouillon") : "devis") + ".pdf",
                Filter = "PDF|*.pdf"
            };
            // Cancelling exits without the fallback, but the finally block still clears the
            // temporary number.
            if (dialog.ShowDialog() != true) return;

            await PdfExporter.ExportAsync(
                QuoteRenderer.Render(_company, doc, Loc.I.IsEnglish), dialog.FileName);
            Statut(Loc.T("PDF.Saved", Path.GetFileName(dialog.FileName)), false);
        }
        catch (Exception ex)
        {
            // Repli : version imprimable
            Statut(Loc.T("PDF.Failed", ex.Message), true);
            // After a failed export, a printable version is written and opened instead; any error
            // from this fallback is ignored so the export message stays visible.
            try
            {
                string path = QuoteRenderer.WriteForPrint(_company, doc, Loc.I.IsEnglish);
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch { }
        }
        finally
        {
            if (numeroTemporaire) doc.Number = "";
        }
    }

    private async void SendMail_Click(object sender, RoutedEventArgs e)
    {
        GridLines.CommitEdit(DataGridEditingUnit.Row, true);
        if (!Saisir()) return;

        // The client is read again from Repo by its id to get its current e-mail address.
        var client = _quote.ClientId is { } cid ? Repo.GetClient(cid) : null;
        if (client is null || string.IsNullOrWhiteSpace(client.Email))
        {
            Statut(Loc.T("MAIL.NoEmail"), true);
            return;
        }

        // Un brouillon se prévisualise sans consommer de numéro
        var doc = _quote;
        bool numeroTemporaire = doc.Number.Length == 0;
        if (numeroTemporaire) doc.Number = _company.NextQuoteNumber + " (brouillon)";

        try
        {
            // The PDF is written to a fixed folder under the system temp path, named like the file
            // in Pdf_Click.
            var dir = Path.Combine(Path.GetTempPath(), "CrmGUARD-Mail");
            string name = (doc.Number.Length > 0 ? doc.Number.Replace(" (brouillon)", "-brouillon")
                                                 : "devis") + ".pdf";
            string pdf = Path.Combine(dir, name);

            await PdfExporter.ExportAsync(
                QuoteRenderer.Render(_company, doc, Loc.I.IsEnglish), pdf);

            string subject = Loc.T("MAIL.QuoteSubject", doc.Number, _company.Name);
            // The total is formatted with the current culture and the validity date as
            // day/month/year.
            string body = Loc.T("MAIL.QuoteBody", doc.Number, doc.Total.ToString("N2"),
                                doc.ValidUntil.ToString("dd/MM/yyyy"), _company.Name);

            // When MapiMailer.Send returns false, a mailto link with escaped subject and body is
            // opened, and Explorer selects the PDF so it can be attached by hand.
            if (MapiMailer.Send(client.Email, client.Name, subject, body, pdf))
                Statut(Loc.T("MAIL.Opened"), false);
            else
            {
                // Pas d'application mail : e-mail ouvert (sans pièce jointe) + PDF affiché
                Process.Start(new ProcessStartInfo("mailto:" + Uri.EscapeDataString(client.Email)
                    + "?subject=" + Uri.EscapeDataString(subject)
                    + "&body=" + Uri.EscapeDataString(body)) { UseShellExecute = true });
                Process.Start(new ProcessStartInfo("explorer.exe",
                    $"/select,\"{pdf}\"") { UseShellExecute = true });
                Statut(Loc.T("MAIL.Fallback"), false);
            }
        }
        catch (Exception ex) { Statut("✕ " + ex.Message, true); }
        finally
        {
            // Le PDF temporaire reste en place le temps que le client mail le prenne
            if (numeroTemporaire) doc.Number = "";
        }
    }

    private void Delete_Click(object sender, RoutedEventArgs e)
    {
        // The message names the quote by its number, or calls it a draft when it has none.
        var label = _quote.Number.Length > 0 ? Loc.T("QCB.TheQuote") + _quote.Number : Loc.T("QCB.ThisDraft");
        _main.Confirm(Loc.T("QCB.DeleteTitle"), label + Loc.T("QCB.DeleteBody"),
                      Loc.T("S.Supprimer"), true, () =>
        {
            // Deletes by id and number, then leaves the view through the caller's callback.
            Repo.DeleteQuote(_quote.Id, _quote.Number);
            _onDone();
        });
    }

    /// <summary>
    /// Leaves without saving, although _quote may already hold in-memory changes such as added
    /// lines or a new VAT rate.
    /// </summary>
    private void Back_Click(object sender, RoutedEventArgs e) => _onDone();

    private void Statut(string message, bool danger)
    {
        TxtStatus.Text = message;
        // Danger messages use the danger brush and all others the success brush.
        TxtStatus.Foreground = (System.Windows.Media.Brush)FindResource(danger ? "BrushDanger" : "BrushOk");
    }
}
