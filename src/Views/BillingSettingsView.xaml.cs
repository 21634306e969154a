/*
 * Edits the company's invoicing settings: automatic invoicing, trigger, template, number prefix
 * and next number, currency, VAT rate, payment days, late fee and discount. Charger copies the
 * stored company into the form, and Appliquer copies the form back onto a company object, keeping
 * stored values where input is invalid. The preview and save handlers both apply the form to a
 * freshly read company, but only save writes it through Repo and then reloads the form. The
 * next-invoice label is recomputed from unsaved input.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SalesGUARD.Models;
using SalesGUARD.Services;

namespace SalesGUARD.Views
{
    // === Paramètres de facturation ==========================================
    // Choix du moment de facturation (déclencheur), du modèle, des conditions par défaut, et facturation automatique.
    public partial class BillingSettingsView : UserControl
    {
        private readonly MainWindow _main;
        private Company _company = new Company();

        public BillingSettingsView(MainWindow main)
        {
            _main = main;
            InitializeComponent();
            FCurrency.ItemsSource = new[] { "EUR", "CHF", "GBP", "USD" };
            FTemplate.ItemsSource = InvoiceTemplate.All;
            // The trigger list holds only labels. Charger maps the stored code to its label, and
            // Appliquer maps the selected label back to a code.
            FTrigger.ItemsSource = InvoiceTriggers.All.Select(t => t.Label).ToArray();
            _company = Repo.GetCompany();
            Charger();
        }

        private void Charger()
        {
            var c = _company;
            FAuto.IsChecked = c.AutoInvoicing;
            FTrigger.SelectedItem = InvoiceTriggers.LabelOf(c.InvoiceTrigger);
            FTemplate.SelectedItem = InvoiceTemplate.ByCode(c.Template);
            FPrefix.Text = c.InvoicePrefix;
            FNextNumber.Text = c.NextNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
            FCurrency.Text = c.Currency;
            FVatRate.Text = c.VatRate.ToString(System.Globalization.CultureInfo.InvariantCulture);
            FPaymentDays.Text = c.PaymentDays.ToString(System.Globalization.CultureInfo.InvariantCulture);
            FLateFee.Text = c.LateFee;
            FDiscount.Text = c.Discount;
            MajNotes();
        }

        private void MajNotes()
        {
            // The label is computed by applying the current, unsaved form values to a freshly read
            // company, so it previews edits without saving them.
            TxtNextInvoice.Text = Appliquer(Repo.GetCompany()).NextInvoiceNumber;
            TxtAutoNote.Text = FAuto.IsChecked == true ? Loc.T("BILL.AutoOn") : Loc.T("BILL.AutoOff");
        }

        private Company Appliquer(Company c)
        {
            c.AutoInvoicing = FAuto.IsChecked == true;
            c.InvoicePrefix = FPrefix.Text.Trim();
            c.Currency = string.IsNullOrWhiteSpace(FCurrency.Text) ? "EUR" : FCurrency.Text.Trim();
            c.LateFee = FLateFee.Text.Trim(); c.Discount = FDiscount.Text.Trim();
            var libelle = FTrigger.SelectedItem as string ?? "";
            // When the selection is empty or matches no label and the lookup gives a null Code,
            // the stored trigger is kept.
            c.InvoiceTrigger = InvoiceTriggers.All.FirstOrDefault(t => t.Label == libelle).Code ?? c.InvoiceTrigger;
            c.Template = (FTemplate.SelectedItem as InvoiceTemplate)?.Code ?? c.Template;
            // Numbers are kept only when valid. The next number must be at least 1 and payment
            // days at least 0, so "0" or "abc" as the next number leaves the stored value.
            if (int.TryParse(FNextNumber.Text, out var n) && n > 0) c.NextNumber = n;
            if (int.TryParse(FPaymentDays.Text, out var d) && d >= 0) c.PaymentDays = d;
            // Commas become dots before an invariant parse, so "7,7" is read as 7.7. Negative
            // rates are ignored.
            if (double.TryParse(FVatRate.Text.Replace(',', '.'), System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out var v) && v >= 0) c.VatRate = v;
            return c;
        }

        /// <summary>
        /// The null check skips the update while InitializeComponent is still building the view and
        /// TxtNextInvoice is not yet assigned.
        /// </summary>
        private void Template_Changed(object s, SelectionChangedEventArgs e) { if (TxtNextInvoice != null) MajNotes(); }

        private void Preview_Click(object s, RoutedEventArgs e)
        {
            var c = Appliquer(Repo.GetCompany());
            // A preview needs a company name. Without one, a red status is shown and nothing is
            // rendered.
            if (c.Name.Length == 0) { Statut(Loc.T("BILL.NeedNameForPreview"), true); return; }
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                    InvoiceRenderer.WritePreview(c, InvoiceRenderer.Sample(c))) { UseShellExecute = true }); Statut(Loc.T("BILL.PreviewOpened"), false); }
            catch (Exception ex) { Statut(Loc.T("CB.PreviewFailed") + ex.Message, true); }
        }

        private void Save_Click(object s, RoutedEventArgs e)
        {
            var c = Appliquer(Repo.GetCompany());
            // Reloading after the save rewrites every field from the saved company, so rejected
            // entries go back to the stored values.
            try { Repo.SaveCompany(c); _company = c; Charger(); Statut(Loc.T("BILL.Saved") + c.NextInvoiceNumber, false); }
            catch (Exception ex) { Statut("✕ " + ex.Message, true); }
        }

        private void Statut(string message, bool danger) { TxtStatus.Text = message; TxtStatus.Foreground = (Brush)FindResource(danger ? "BrushDanger" : "BrushOk"); }
    }
}
