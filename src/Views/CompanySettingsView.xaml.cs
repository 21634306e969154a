/*
 * Edits your own company's record. The constructor reads it from the repository into _company, and
 * Charger copies each field into the form. On save, Appliquer writes the trimmed box values onto a
 * copy fetched again from the repository, and an empty name is refused. After Repo.SaveCompany
 * succeeds, that copy becomes _company and is reloaded into the form. Statut reports the outcome
 * in a label coloured with the danger or success brush.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using SalesGUARD.Models;
using SalesGUARD.Services;

namespace SalesGUARD.Views;

/// <summary>Informations de <b>votre</b> société — celles qui figurent sur les devis, en-tête de courrier
/// et factures.</summary>
public partial class CompanySettingsView : UserControl
{
    private readonly MainWindow _main;
    /// <summary>
    /// Starts as an empty instance so the field is never null, and the constructor replaces it
    /// right away.
    /// </summary>
    private Company _company = new();

    public CompanySettingsView(MainWindow main)
    {
        _main = main;
        InitializeComponent();
        FCountry.ItemsSource = Countries.Names;
        _company = Repo.GetCompany();
        Charger();
    }

    private void Charger()
    {
        var c = _company;
        FName.Text = c.Name;
        FLegalForm.Text = c.LegalForm;
        FCapital.Text = c.Capital;
        FAddress.Text = c.Address;
        FPostalCode.Text = c.PostalCode;
        FCity.Text = c.City;
        FCountry.Text = c.Country;
        FVat.Text = c.Vat;
        FRegistryId.Text = c.RegistryId;
        FRcs.Text = c.Rcs;
        FEmail.Text = c.Email;
        FPhone.Text = c.Phone;
        FWebsite.Text = c.Website;
        FIban.Text = c.Iban;
        FBic.Text = c.Bic;
        FBank.Text = c.Bank;
        FLogoPath.Text = c.LogoPath;
        FLegalFooter.Text = c.LegalFooter;
    }

    /// <summary>
    /// Changes the given instance in place and returns it, so the caller can chain the call.
    /// </summary>
    private Company Appliquer(Company c)
    {
        c.Name = FName.Text.Trim();
        c.LegalForm = FLegalForm.Text.Trim();
        c.Capital = FCapital.Text.Trim();
        c.Address = FAddress.Text.Trim();
        c.PostalCode = FPostalCode.Text.Trim();
        c.City = FCity.Text.Trim();
        c.Country = FCountry.Text.Trim();
        c.Vat = FVat.Text.Trim();
        c.RegistryId = FRegistryId.Text.Trim();
        c.Rcs = FRcs.Text.Trim();
        c.Email = FEmail.Text.Trim();
        c.Phone = FPhone.Text.Trim();
        c.Website = FWebsite.Text.Trim();
        c.Iban = FIban.Text.Trim();
        c.Bic = FBic.Text.Trim();
        c.Bank = FBank.Text.Trim();
        c.LogoPath = FLogoPath.Text.Trim();
        c.LegalFooter = FLegalFooter.Text.Trim();
        return c;
    }

    private void Browse_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Filter = "Images (*.png;*.jpg;*.jpeg;*.svg)|*.png;*.jpg;*.jpeg;*.svg|" + Loc.T("CS.AllFiles") + "|*.*",
            Title = Loc.T("CS.ChooseLogo")
        };
        // Only the path is stored. The image file is neither read nor copied here.
        if (dlg.ShowDialog() == true) FLogoPath.Text = dlg.FileName;
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // Properties that Appliquer does not set keep the values just read from the repository.
        var c = Appliquer(Repo.GetCompany());
        // Appliquer has already trimmed the name, so a name made only of spaces also counts as
        // empty.
        if (c.Name.Length == 0)
        {
            Statut(Loc.T("CS.NameRequired"), danger: true);
            FName.Focus();
            return;
        }
        try
        {
            Repo.SaveCompany(c);
            // _company is replaced only after a successful save, so a failure leaves the user's
            // input in the form.
            _company = c;
            Charger();                  // re-normalise les affichages
            Statut(Loc.T("CS.Saved"), danger: false);
        }
        catch (Exception ex)
        {
            Statut("✕ " + ex.Message, danger: true);
        }
    }

    private void Statut(string message, bool danger)
    {
        TxtStatus.Text = message;
        TxtStatus.Foreground = (System.Windows.Media.Brush)FindResource(danger ? "BrushDanger" : "BrushOk");
    }
}
