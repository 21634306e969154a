/*
 * Edits one invoice in place. Charger copies the Invoice into the controls, and Saisir validates
 * the form and copies it back. The save, emit, preview, PDF and mail actions then call Repo,
 * InvoiceRenderer, PdfExporter and MapiMailer. The _chargement flag keeps the change handlers
 * quiet while values load, so loading never triggers the auto-fill of address, due date or payment
 * date. Each of those actions first commits the grid's pending row edit and then runs Saisir. A
 * draft being rendered borrows a temporary number that a finally block clears, and _onDone is
 * called to leave the view.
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

/// <summary>Édition d'une facture : client, lignes, montants, statut et paiement, puis PDF.</summary>
public partial class InvoiceEditView : UserControl
{
    /// <summary>
    /// _main only supplies the confirmation dialog. _invoice is the caller's object, edited in
    /// place, so changes copied by Saisir or Recalculer stay on it even when nothing is saved.
    /// </summary>
    private readonly MainWindow _main;
    private readonly Invoice _invoice;
    private readonly Action _onDone;
    private readonly Company _company;
    /// <summary>
    /// True while Charger pushes values into the controls. The handlers then return early, so these
    /// programmatic changes are not treated as user edits.
    /// </summary>
    private bool _chargement;

    public InvoiceEditView(MainWindow main, Invoice invoice, Action onDone)
    {
        _main = main;
        _invoice = invoice;
        _onDone = onDone;
        InitializeComponent();
        // The company is read once per view; it supplies the defaults, the payment delay and the
        // next invoice number.
        _company = Repo.GetCompany();

        // Les gestionnaires de changement ne complètent rien pendant le chargement des valeurs.
        _chargement = true;
        // Assigning items sources and selections can raise selection events, which is why the flag
        // is raised before this point.
        FClient.ItemsSource = Repo.Clients("", "", "", "");
        FStatus.ItemsSource = InvoiceStatuses.All;
        FPaymentMethod.ItemsSource = PaymentMethods.All;

        // Une facture neuve prend la devise, le taux de TVA et le délai de paiement de la société.
        if (invoice.Id == 0)
        {
            invoice.Currency = _company.Currency;
            invoice.VatRate = _company.VatRate;
            // The due date is the invoice date plus the company delay, for example 30 days when
            // PaymentDays is 0.
            invoice.DueDate = invoice.Date.AddDays(DelaiPaiement());
        }

        Charger();
        _chargement = false;
        // Recalculer runs after the flag drops, so the VAT text just loaded is parsed back into
        // the invoice and the totals appear.
        Recalculer();
    }

    /// <summary>
    /// A PaymentDays of zero or less falls back to 30 days.
    /// </summary>
    private int DelaiPaiement() => _company.PaymentDays > 0 ? _company.PaymentDays : 30;

    private void Charger()
    {
        var f = _invoice;
        // Three possible titles: a new invoice, a numbered invoice, or a saved draft that has no
        // number yet.
        TxtTitle.Text = f.Id == 0 ? Loc.T("CB.NewInvoice")
            : f.Number.Length > 0 ? Loc.T("CB.InvoicePrefix") + f.Number : Loc.T("CB.InvoiceDraft");

        // A null ClientId leaves the client combo empty, and Saisir rejects that later.
        if (f.ClientId.HasValue) FClient.SelectedValue = f.ClientId.Value;
        FReference.Text = f.Reference;
        FDate.SelectedDate = f.Date;
        FDueDate.SelectedDate = f.DueDate;
        // The invariant culture writes a dot, for example 21.5, and Recalculer accepts either a
        // dot or a comma.
        FVatRate.Text = f.VatRate.ToString(CultureInfo.InvariantCulture);
        FClientAddress.Text = f.ClientAddress;
        FClientVat.Text = f.ClientVat;
        FNotes.Text = f.Notes;
        FStatus.SelectedItem = f.Status;
        FPaidAt.SelectedDate = f.PaidAt;
        FPaymentMethod.SelectedItem = f.PaymentMethod;
        FArchived.IsChecked = f.Archived;

        TxtNumber.Text = f.Number.Length > 0 ? f.Number : Loc.T("QCB.OnIssue");
        // Clearing ItemsSource first makes the grid rebuild its rows even though the same list
        // instance is assigned again.
        GridLines.ItemsSource = null;
        GridLines.ItemsSource = f.Lines;
        BtnDelete.Visibility = f.Id == 0 ? Visibility.Collapsed : Visibility.Visible;
        MajBadge();
    }

    private void MajBadge()
    {
        TxtBadge.Text = _invoice.StatusDisplay;
        // Overdue comes before status, so an overdue invoice always gets the danger brush. A
        // status other than paid or issued gets the muted brush.
        var cle = _invoice.Overdue ? "BrushDanger"
            : _invoice.Status == InvoiceStatuses.Payee ? "BrushOk"
            : _invoice.Status == InvoiceStatuses.Emise ? "BrushAccent" : "BrushTextMuted";
        TxtBadge.Foreground = (System.Windows.Media.Brush)FindResource(cle);
        // L'émission n'est proposée que pour un brouillon.
        BtnEmit.IsEnabled = _invoice.Status == InvoiceStatuses.Brouillon;
    }

    private void Client_Changed(object sender, SelectionChangedEventArgs e)
    {
        // The null check covers the handler running before the FClientAddress field is set.
        if (_chargement || FClientAddress is null) return;
        // Only a real Client selection fills fields. Address parts are joined with \n after blanks
        // are dropped, so Address "Rue 1" with no postal code or city and Country "France" gives
        // "Rue 1\nFrance".
        if (FClient.SelectedItem is not Client c) return;
        // L'adresse et la TVA du client ne remplissent que des cases vides.
        if (FClientAddress.Text.Trim().Length == 0)
            FClientAddress.Text = string.Join("\n", new[] { c.Address, $"{c.PostalCode} {c.City}".Trim(), c.Country }
                .Where(x => !string.IsNullOrWhiteSpace(x)));
        if (FClientVat.Text.Trim().Length == 0) FClientVat.Text = c.Vat;
    }

    private void AddLine_Click(object sender, RoutedEventArgs e)
    {
        // A new line starts at quantity 1 and price 0. Its empty label means Saisir does not count
        // it as a real line until it is edited.
        _invoice.Lines.Add(new InvoiceLine { Label = "", Quantity = 1, UnitPrice = 0 });
        RafraichirLignes();
    }

    private void RemoveLine_Click(object sender, RoutedEventArgs e)
    {
        // Without a selected row, only a warning is shown and nothing is removed.
        if (GridLines.SelectedItem is not InvoiceLine l) { Statut(Loc.T("QCB.SelectLine"), true); return; }
        _invoice.Lines.Remove(l);
        RafraichirLignes();
    }

    /// <summary>
    /// Rebinds the grid and refreshes the totals after any change to the line list.
    /// </summary>
    private void RafraichirLignes()
    {
        GridLines.ItemsSource = null;
        GridLines.ItemsSource = _invoice.Lines;
        Recalculer();
    }

    /// <summary>
    /// CellEditEnding fires before the new value reaches the InvoiceLine. Recalculating right away
    /// would still show the old totals, hence the deferred call.
    /// </summary>
    private void Line_Edited(object? sender, DataGridCellEditEndingEventArgs e)
    {
        // Laisser la grille valider la cellule avant de recalculer
        Dispatcher.BeginInvoke(new Action(RafraichirLignes));
    }

    private void Totaux_Changed(object sender, RoutedEventArgs e) => Recalculer();

    /// <summary>
    /// Example: "21,5" becomes "21.5" and sets the rate to 21.5, shown as 21,5 %; "-3" or "abc"
    /// keep the previous rate. Amounts come from the invoice's SubTotal, VatAmount and Total, in
    /// fr-FR format with two decimals.
    /// </summary>
    private void Recalculer()
    {
        // Virgule acceptée ; une saisie illisible ou négative garde le taux précédent.
        _invoice.VatRate = double.TryParse((FVatRate.Text ?? "").Replace(',', '.'),
            NumberStyles.Any, CultureInfo.InvariantCulture, out var tva) && tva >= 0
            ? tva : _invoice.VatRate;

        var fr = new CultureInfo("fr-FR");
        TxtHt.Text = _invoice.SubTotal.ToString("N2", fr) + " €";
        TxtTvaLabel.Text = Loc.T("CB.VatLabel") + _invoice.VatRate.ToString("0.##", fr) + " %";
        TxtTva.Text = _invoice.VatAmount.ToString("N2", fr) + " €";
        TxtTtc.Text = _invoice.Total.ToString("N2", fr) + " €";
    }

    private void Date_Changed(object sender, SelectionChangedEventArgs e)
    {
        // The handler skips during loading, so a stored due date is not overwritten, and skips
        // while the due date control is not yet available.
        if (_chargement || FDueDate is null) return;
        // With a 30-day delay, a missing due date, or one on or before the new date, becomes that
        // date plus 30 days; a later due date is kept.
        if (FDate.SelectedDate is null) return;
        // Échéance repoussée à date + délai de paiement quand elle est vide ou n'est pas après la date
        if (FDueDate.SelectedDate is null || FDueDate.SelectedDate <= FDate.SelectedDate)
            FDueDate.SelectedDate = FDate.SelectedDate.Value.AddDays(DelaiPaiement());
    }

    private void Status_Changed(object sender, SelectionChangedEventArgs e)
    {
        // A payment date already entered is kept, and leaving the paid status does not clear it.
        if (_chargement || FPaidAt is null) return;
        // Date de paiement mise à aujourd'hui au passage en « Payée », si elle est vide.
        if (FStatus.SelectedItem is InvoiceStatuses.Payee && FPaidAt.SelectedDate is null)
            FPaidAt.SelectedDate = DateTime.Today;
    }

    /// <summary>
    /// Validates, then copies every control into _invoice. It returns false with a status message,
    /// writing nothing, when no client is chosen or no line has a label. Lines with a blank label
    /// are kept in the list.
    /// </summary>
    private bool Saisir()
    {
        if (FClient.SelectedItem is not Client c) { Statut(Loc.T("QCB.ChooseClient"), true); return false; }
        if (_invoice.Lines.Count(l => !string.IsNullOrWhiteSpace(l.Label)) == 0)
            { Statut(Loc.T("QCB.AddLine"), true); return false; }

        _invoice.ClientId = c.Id;
        _invoice.ClientName = c.Name;
        _invoice.ClientAddress = FClientAddress.Text.Trim();
        _invoice.ClientVat = FClientVat.Text.Trim();
        _invoice.Reference = FReference.Text.Trim();
        _invoice.Notes = FNotes.Text.Trim();
        // Empty date pickers fall back to today and to that date plus the payment delay.
        _invoice.Date = FDate.SelectedDate ?? DateTime.Today;
        _invoice.DueDate = FDueDate.SelectedDate ?? _invoice.Date.AddDays(DelaiPaiement());
        // No status selected means draft, and no payment method selected means an empty string.
        _invoice.Status = FStatus.SelectedItem as string ?? InvoiceStatuses.Brouillon;
        _invoice.PaidAt = FPaidAt.SelectedDate;
        _invoice.PaymentMethod = FPaymentMethod.SelectedItem as string ?? "";
        _invoice.Archived = FArchived.IsChecked == true;
        // Re-reads the rate from FVatRate and refreshes the displayed totals from the copied data.
        Recalculer();
        return true;
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // Commits a row still being edited, so its values are in Lines before Saisir reads them.
        GridLines.CommitEdit(DataGridEditingUnit.Row, true);
        if (!Saisir()) return;
        try
        {
            Repo.SaveInvoice(_invoice);
            // Reloads the form so the title, number and delete button match _invoice after
            // SaveInvoice.
            Charger();
            Statut(Loc.T("QCB.Saved"), false);
        }
        catch (Exception ex) { Statut("✕ " + ex.Message, true); }
    }

    private void Emit_Click(object sender, RoutedEventArgs e)
    {
        GridLines.CommitEdit(DataGridEditingUnit.Row, true);
        if (!Saisir()) return;
        // The form is copied into _invoice before the confirmation, so those changes stay in
        // memory even if the user declines.
        _main.Confirm(Loc.T("CB.EmitTitle"), Loc.T("QCB.EmitBody"), Loc.T("Q.Send"), false, () =>
        {
            try
            {
                // EmitInvoice returns the number shown in the status. Charger then redraws the
                // badge, which disables emission unless the status is still draft.
                var number = Repo.EmitInvoice(_invoice);
                Charger();
                Statut(Loc.T("CB.Emitted", number), false);
            }
            catch (Exception ex) { Statut("✕ " + ex.Message, true); }
        });
    }

    /// <summary>
    /// Un brouillon emprunte, le temps du rendu, le prochain numéro de la société suivi de
    /// « (brouillon) », sans le consommer ; le numéro vide est rétabli ensuite.
    /// </summary>
    private bool NumeroTemporaire()
    {
        // An invoice that already has a number keeps it, and the false result tells the caller not
        // to clear it afterwards.
        if (_invoice.Number.Length > 0) return false;
        _invoice.Number = _company.NextInvoiceNumber + " (brouillon)";
        return true;
    }

    /// <summary>
    /// A borrowed number "X (brouillon)" gives "X-brouillon.pdf"; with no number at all the name is
    /// "facture.pdf".
    /// </summary>
    private string NomPdf() =>
        (_invoice.Number.Length > 0 ? _invoice.Number.Replace(" (brouillon)", "-brouillon") : "facture") + ".pdf";

    private void Preview_Click(object sender, RoutedEventArgs e)
    {
        GridLines.CommitEdit(DataGridEditingUnit.Row, true);
        if (!Saisir()) return;
        // Paired with the finally below; without it, a draft would keep the borrowed number in
        // memory after rendering.
        bool numeroTemporaire = NumeroTemporaire();
        try
        {
            string path = InvoiceRenderer.WritePreview(_company, _invoice);
            // UseShellExecute opens the HTML file with the program the system associates with it.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            Statut(Loc.T("CB.PreviewOpened"), false);
        }
        catch (Exception ex) { Statut(Loc.T("CB.PreviewFailed") + ex.Message, true); }
        finally { if (numeroTemporaire) _invoice.Number = ""; }
    }

    private async void Pdf_Click(object sender, RoutedEventArgs e)
    {
        GridLines.CommitEdit(DataGridEditingUnit.Row, true);
        if (!Saisir()) return;
        bool numeroTemporaire = NumeroTemporaire();
        try
        {
            // Cancelling the dialog returns inside the try, and the finally still clears the
            // borrowed number.
            var dialog = new Microsoft.Win32.SaveFileDialog { FileName = NomPdf(), Filter = "PDF|*.pdf" };
            if (dialog.ShowDialog() != true) return;

            // The UI thread stays free during the export, and the temporary number stays on the
            // invoice until the await completes.
            await PdfExporter.ExportAsync(InvoiceRenderer.Render(_company, _invoice), dialog.FileName);
            Statut(Loc.T("PDF.Saved", Path.GetFileName(dialog.FileName)), false);
        }
        catch (Exception ex)
        {
            // Repli : version imprimable
            Statut(Loc.T("PDF.Failed", ex.Message), true);
            // When the PDF export fails, for instance with no browser found or no file written,
            // the printable HTML with its print script opens instead. Errors in that step are
            // ignored, so the earlier message stays.
            try
            {
                string path = InvoiceRenderer.WriteForPrint(_company, _invoice);
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch { }
        }
        finally { if (numeroTemporaire) _invoice.Number = ""; }
    }

    private async void SendMail_Click(object sender, RoutedEventArgs e)
    {
        GridLines.CommitEdit(DataGridEditingUnit.Row, true);
        if (!Saisir()) return;

        // The email address comes from the stored client record, not from the form.
        var client = _invoice.ClientId is { } cid ? Repo.GetClient(cid) : null;
        if (client is null || string.IsNullOrWhiteSpace(client.Email))
        {
            Statut(Loc.T("MAIL.NoEmail"), true);
            return;
        }

        // The temporary number is taken only after the email check, so the early return above
        // needs no cleanup.
        bool numeroTemporaire = NumeroTemporaire();
        try
        {
            // A fixed temporary folder; ExportAsync creates it if needed and deletes any earlier
            // file with the same name.
            string pdf = Path.Combine(Path.GetTempPath(), "CrmGUARD-Mail", NomPdf());
            await PdfExporter.ExportAsync(InvoiceRenderer.Render(_company, _invoice), pdf);

            string subject = Loc.T("MAIL.InvoiceSubject", _invoice.Number, _company.Name);
            // Here the total is formatted with the current culture, unlike the fr-FR totals shown
            // on screen.
            string body = Loc.T("MAIL.InvoiceBody", _invoice.Number, _invoice.Total.ToString("N2"),
                                _invoice.DueDate.ToString("dd/MM/yyyy"), _company.Name);

            // Send also returns true when the user cancels in the mail program, so the fallback
            // runs only when Simple MAPI reports another error or cannot be loaded.
            if (MapiMailer.Send(client.Email, client.Name, subject, body, pdf))
                Statut(Loc.T("MAIL.Opened"), false);
            else
            {
                // Pas d'application mail : e-mail ouvert (sans pièce jointe) + PDF affiché
                Process.Start(new ProcessStartInfo("mailto:" + Uri.EscapeDataString(client.Email)
                    + "?subject=" + Uri.EscapeDataString(subject)
                    + "&body=" + Uri.EscapeDataString(body)) { UseShellExecute = true });
                // Opens Explorer with the PDF selected, so the user can attach it to the mailto
                // message by hand.
                Process.Start(new ProcessStartInfo("explorer.exe",
                    $"/select,\"{pdf}\"") { UseShellExecute = true });
                Statut(Loc.T("MAIL.Fallback"), false);
            }
        }
        catch (Exception ex) { Statut("✕ " + ex.Message, true); }
        finally { if (numeroTemporaire) _invoice.Number = ""; }
    }

    private void Delete_Click(object sender, RoutedEventArgs e)
    {
        // A numbered invoice is named in the message; a draft gets a generic wording.
        var message = _invoice.Number.Length > 0 ? Loc.T("CB.DeleteBody", _invoice.Number)
            : Loc.T("QCB.ThisDraft") + Loc.T("QCB.DeleteBody");
        _main.Confirm(Loc.T("CB.DeleteTitle"), message, Loc.T("S.Supprimer"), true, () =>
        {
            // Runs only after confirmation, then leaves the view through _onDone.
            Repo.DeleteInvoice(_invoice.Id, _invoice.Number);
            _onDone();
        });
    }

    private void Back_Click(object sender, RoutedEventArgs e) => _onDone();

    /// <summary>
    /// A single status line; danger selects the error brush, otherwise the success brush is used.
    /// </summary>
    private void Statut(string message, bool danger)
    {
        TxtStatus.Text = message;
        TxtStatus.Foreground = (System.Windows.Media.Brush)FindResource(danger ? "BrushDanger" : "BrushOk");
    }
}
