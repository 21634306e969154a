/*
 * Shows a filterable list of current or archived invoices, chosen by a constructor flag, with
 * summary totals and actions on the selected row. The constructor fills the client, status and
 * year filters, then calls Recharger. Recharger queries Repo with the filter values, rebinds the
 * grid, and recomputes the four KPI totals and the subtitle. Every filter change and reset goes
 * through it. Row actions re-fetch the full invoice by Id before changing it, saving it through
 * Repo or passing it to the shell or a file. Outcomes and errors are reported in the status line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using SalesGUARD.Models;
using SalesGUARD.Services;

namespace SalesGUARD.Views
{
    public partial class InvoicesView : UserControl, IQuickActions
    {
        private readonly MainWindow _main;
        /// <summary>
        /// Chosen once at construction. It is passed to every Repo.Invoices query, flips the
        /// Archive button and action, and is carried into the view recreated after editing.
        /// </summary>
        private readonly bool _archives;
        /// <summary>
        /// Holds the rows currently shown. KPIs, the subtitle and the CSV export all use this
        /// filtered list, not the whole table.
        /// </summary>
        private List<Invoice> _invoices = [];
        /// <summary>
        /// Starts true so the SelectedIndex assignments in the constructor do not fire Recharger
        /// before every combo is filled.
        /// </summary>
        private bool _chargement = true;

        public InvoicesView(MainWindow main, bool archives = false)
        {
            _main = main;
            _archives = archives;
            InitializeComponent();
            TxtTitle.Text = archives ? Loc.T("CB.ArchivedInvoices") : Loc.T("CB.Invoices");

            // The Id 0 entry is the "all clients" choice. Recharger turns a selected value of 0
            // into a null client filter.
            var clients = new List<Client> { new() { Id = 0, Name = "Tous les clients" } };
            clients.AddRange(Repo.Clients("", "", "", ""));
            FClient.ItemsSource = clients;
            FClient.SelectedIndex = 0;

            FStatus.ItemsSource = InvoiceStatuses.Filters;
            FStatus.SelectedIndex = 0;

            var annees = new List<string> { "Toutes" };
            // Lists the current year and the four before it, newest first, after the "Toutes"
            // entry.
            annees.AddRange(Enumerable.Range(0, 5).Select(i => (DateTime.Today.Year - i).ToString()));
            FYear.ItemsSource = annees;
            FYear.SelectedIndex = 0;

            _chargement = false;
            Recharger();
        }

        private void Recharger()
        {
            // Both a value of 0 and a value that is not an int give null, so the client filter is
            // dropped in those cases.
            var clientId = FClient.SelectedValue as int? == 0 ? null : FClient.SelectedValue as int?;
            // "Toutes" fails to parse and gives null, meaning no year filter. An entry such as
            // "2023" becomes the int 2023.
            int? annee = int.TryParse(FYear.SelectedItem as string, out var y) ? y : null;
            _invoices = Repo.Invoices(FSearch.Text, FStatus.SelectedItem as string ?? "Tous", clientId, annee, _archives);
            // Clearing first makes the grid drop its old binding even if the same list instance
            // comes back.
            GridInvoices.ItemsSource = null;
            GridInvoices.ItemsSource = _invoices;

            decimal total = _invoices.Sum(f => f.Total);
            decimal payees = _invoices.Where(f => f.Status == "Payée").Sum(f => f.Total);
            decimal enRetard = _invoices.Where(f => f.Overdue).Sum(f => f.Total);
            // An issued invoice counts as pending only while it is not flagged Overdue. This keeps
            // it out of both the pending and the overdue totals at once.
            decimal enAttente = _invoices.Where(f => f.Status == "Émise" && !f.Overdue).Sum(f => f.Total);
            KpiTotal.Text = Montant(total);
            KpiPaid.Text = Montant(payees);
            KpiPending.Text = Montant(enAttente);
            KpiOverdue.Text = Montant(enRetard);

            // The draft suffix is added only when at least one row has status "Brouillon". For
            // example, 12 rows with 2 drafts gives "12 facture(s) — dont 2 brouillon(s)".
            TxtSubtitle.Text = _invoices.Count + " facture(s)" + (_archives ? " archivée(s)" : "")
                + (_invoices.Count(f => f.Status == "Brouillon") > 0
                    ? " — dont " + _invoices.Count(f => f.Status == "Brouillon") + " brouillon(s)" : "");
            BtnArchive.Content = _archives ? Loc.T("CB.Unarchive") : Loc.T("CB.Archive");
            // Recharger clears the status line, so callers must set their message after calling
            // it.
            TxtStatus.Text = "";
        }

        /// <summary>
        /// Formats with French grouping and a comma decimal, for example 1234.5 gives "1 234,50 €".
        /// </summary>
        private static string Montant(decimal v) => v.ToString("N2", new CultureInfo("fr-FR")) + " €";

        private void Filter_Changed(object sender, SelectionChangedEventArgs e) { if (!_chargement) Recharger(); }
        private void Search_Changed(object sender, TextChangedEventArgs e) { if (!_chargement) Recharger(); }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // Suppresses the change handlers while all four filters are reset, so only the single
            // Recharger below runs.
            _chargement = true;
            FSearch.Text = "";
            FClient.SelectedIndex = 0;
            FStatus.SelectedIndex = 0;
            FYear.SelectedIndex = 0;
            _chargement = false;
            Recharger();
        }

        /// <summary>
        /// A new invoice has Id 0, so Ouvrir skips the repository lookup for it.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e) => Ouvrir(new Invoice());
        public bool FocusSearch() { FSearch.Focus(); FSearch.SelectAll(); return true; }
        public bool NewItem() { New_Click(this, new RoutedEventArgs()); return true; }
        public bool GoBack() => false;
        private void Grid_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (GridInvoices.SelectedItem is Invoice f) Ouvrir(f);
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            var f = Selection();
            if (f != null) Ouvrir(f);
        }

        private void Ouvrir(Invoice f)
        {
            // Loads the stored invoice by Id. It falls back to the grid row if the lookup returns
            // null.
            var complete = f.Id != 0 ? (Repo.GetInvoice(f.Id) ?? f) : f;
            // Copied into a local for the callback, which builds a fresh list view in the same
            // mode. That view reloads its data after editing.
            var archives = _archives;
            _main.ShowView(new InvoiceEditView(_main, complete, () =>
                _main.ShowView(new InvoicesView(_main, archives))));
        }

        /// <summary>
        /// Returns the selected row or writes a prompt and returns null. Some callers overwrite the
        /// prompt with a more specific one.
        /// </summary>
        private Invoice? Selection()
        {
            if (GridInvoices.SelectedItem is Invoice f) return f;
            TxtStatus.Text = Loc.T("CB.SelectInvoice");
            return null;
        }

        private void Paid_Click(object sender, RoutedEventArgs e)
        {
            var f = Selection();
            if (f == null) return;
            // Checked on the grid row before the full invoice is loaded, so a paid invoice is
            // never re-saved or re-dated.
            if (f.Status == "Payée") { TxtStatus.Text = Loc.T("CB.InvoiceAlreadyPaid"); return; }
            var complete = Repo.GetInvoice(f.Id);
            if (complete == null) return;
            complete.Status = "Payée";
            complete.PaidAt = DateTime.Today;
            Repo.SaveInvoice(complete);
            // Reload happens before the message, since Recharger blanks TxtStatus.
            Recharger();
            TxtStatus.Text = "✓ " + (complete.Number.Length > 0 ? complete.Number : "Brouillon")
                + " marquée payée le " + complete.PaidDisplay + ".";
        }

        private void Archive_Click(object sender, RoutedEventArgs e)
        {
            var f = Selection();
            if (f == null) return;
            var complete = Repo.GetInvoice(f.Id);
            if (complete == null) return;
            // Toggles by view: from the current list the invoice is archived, and from the archive
            // view it is restored.
            complete.Archived = !_archives;
            Repo.SaveInvoice(complete);
            Recharger();
            TxtStatus.Text = _archives ? "✓ Facture remise dans la liste courante." : "✓ Facture archivée.";
        }

        private void Preview_Click(object sender, RoutedEventArgs e)
        {
            var f = Selection();
            if (f == null) return;
            var complete = Repo.GetInvoice(f.Id);
            if (complete == null) return;
            try
            {
                // WritePreview's return value is opened through the shell with UseShellExecute, so
                // the system's default handler is used. Any failure is shown with its message.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(InvoiceRenderer.WritePreview(Repo.GetCompany(), complete))
                    { UseShellExecute = true });
                TxtStatus.Text = Loc.T("CB.PreviewOpened");
            }
            catch (Exception ex) { TxtStatus.Text = Loc.T("CB.PreviewFailed") + ex.Message; }
        }

        private void Pdf_Click(object sender, RoutedEventArgs e)
        {
            var f = Selection();
            // Replaces Selection's generic prompt with an export-specific one.
            if (f == null) { TxtStatus.Text = Loc.T("CB.SelectInvoiceExport"); return; }
            var complete = Repo.GetInvoice(f.Id);
            if (complete == null) return;
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(InvoiceRenderer.WriteForPrint(Repo.GetCompany(), complete))
                    { UseShellExecute = true });
                TxtStatus.Text = Loc.T("CB.ExportPdfHint");
            }
            catch (Exception ex) { TxtStatus.Text = "Export impossible : " + ex.Message; }
        }

        private void Remind_Click(object sender, RoutedEventArgs e)
        {
            var f = Selection();
            if (f == null) { TxtStatus.Text = Loc.T("CB.SelectInvoiceRemind"); return; }
            var complete = Repo.GetInvoice(f.Id);
            if (complete == null) return;
            // Paid, draft and cancelled invoices are refused in that order, each with its own
            // message, before any mail is built.
            if (complete.Status == "Payée") { TxtStatus.Text = Loc.T("CB.InvoiceAlreadyPaid2"); return; }
            if (complete.Status == "Brouillon") { TxtStatus.Text = Loc.T("CB.IssueBeforeRemind"); return; }
            if (complete.Status == "Annulée") { TxtStatus.Text = Loc.T("CB.InvoiceCancelled"); return; }

            var courriel = "";
            // Stays empty when the invoice has no client or the client has no e-mail. The draft
            // then opens with no recipient.
            if (complete.ClientId is int cid) courriel = Repo.GetClient(cid)?.Email ?? "";
            var societe = Repo.GetCompany();
            // Whole days from the due date to today. For example, a due date three days ago gives
            // 3, which uses the overdue wording. Zero or negative values use the upcoming-due
            // wording.
            int retard = (DateTime.Today - complete.DueDate.Date).Days;
            bool enRetard = retard > 0;
            string objet = "Relance — facture " + complete.Number;
            var corps = new StringBuilder();
            corps.AppendLine("Bonjour,");
            corps.AppendLine();
            if (enRetard) corps.AppendLine($"Sauf erreur de notre part, la facture {complete.Number} d'un montant de {complete.TotalDisplay}, échue le {complete.DueDate:dd/MM/yyyy} (soit {retard} jour(s) de retard), " + "demeure impayée à ce jour.");
            else corps.AppendLine($"Nous nous permettons de vous rappeler que la facture {complete.Number} d'un montant de {complete.TotalDisplay} arrive à échéance le {complete.DueDate:dd/MM/yyyy}.");
            corps.AppendLine();
            corps.AppendLine("Nous vous remercions de bien vouloir procéder à son règlement dans les meilleurs délais.");
            corps.AppendLine("Si votre paiement a été effectué entre-temps, merci de ne pas tenir compte de ce message.");
            corps.AppendLine();
            corps.AppendLine("Bien cordialement,");
            if (!string.IsNullOrWhiteSpace(societe?.Name))
                corps.AppendLine(societe!.Name);

            // Each part is percent-encoded so spaces, line breaks, "&" and "?" in the subject or
            // body cannot break the mailto query.
            string lien = "mailto:" + Uri.EscapeDataString(courriel)
                + "?subject=" + Uri.EscapeDataString(objet)
                + "&body=" + Uri.EscapeDataString(corps.ToString());
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(lien) { UseShellExecute = true });
                TxtStatus.Text = string.IsNullOrWhiteSpace(courriel)
                    ? "Brouillon de relance ouvert (aucune adresse e-mail enregistrée pour ce client)."
                    : "Brouillon de relance ouvert dans votre messagerie.";
            }
            catch (Exception ex) { TxtStatus.Text = Loc.T("CB.MailFailed") + ex.Message; }
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // The suggested file name carries today's date as yyyy-MM-dd.
            var dlg = new Microsoft.Win32.SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = "factures-" + DateTime.Today.ToString("yyyy-MM-dd") + ".csv" };
            if (dlg.ShowDialog() != true) return;
            try
            {
                var csv = new StringBuilder();
                csv.AppendLine("Numéro;Date;Échéance;Client;Objet;Référence;Statut;Payée le;HT;TVA;TTC");
                // Exports only the filtered rows on screen. Display dates and amounts are written
                // as they are, and free-text fields go through Csv.
                foreach (var f in _invoices)
                    csv.AppendLine(string.Join(";",
                        Csv(f.Number), f.DateDisplay, f.DueDisplay, Csv(f.ClientName), Csv(f.Subject), Csv(f.Reference),
                        Csv(f.StatusDisplay), f.PaidDisplay,
                        f.SubTotal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                        f.VatAmount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                        f.Total.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));
                // Passing true writes a UTF-8 byte order mark so readers can detect the encoding
                // of the accented headers.
                File.WriteAllText(dlg.FileName, csv.ToString(), new UTF8Encoding(true));
                TxtStatus.Text = "✓ " + _invoices.Count + " ligne(s) exportée(s).";
            }
            catch (Exception ex) { TxtStatus.Text = "Export impossible : " + ex.Message; }
        }

        /// <summary>
        /// Text fields are not quoted, so ";" is swapped for ",", carriage returns are dropped and
        /// line feeds become spaces to keep one record per line with a fixed column count.
        /// </summary>
        private static string Csv(string? s) => (s ?? "").Replace(";", ",").Replace("\r", "").Replace("\n", " ");
    }
}
