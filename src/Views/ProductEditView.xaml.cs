/*
 * Shows a form for creating or editing one product and writes the values back onto the Product it
 * was given. The kind list is managed in place: a hidden panel adds a new kind, and a kind can be
 * deleted only when no product uses it. Saving requires a code and a name and refuses a code
 * already held by another product, ignoring case. It then changes the passed Product, persists it
 * through Repo.SaveProduct and calls the callback. Cancel calls the same callback without saving.
 */
using System.Globalization;
using System.Windows;
using SalesGUARD.Models;
using SalesGUARD.Services;

namespace SalesGUARD.Views;

public partial class ProductEditView : System.Windows.Controls.UserControl
{
    private readonly MainWindow _main;
    private readonly Product _product;
    private readonly Action _onDone;

    public ProductEditView(MainWindow main, Product product, Action onDone)
    {
        InitializeComponent();
        _main = main;
        _product = product;
        _onDone = onDone;
        // An Id of 0 marks a product that has not been saved yet, which selects the "new product"
        // title.
        TxtTitle.Text = product.Id == 0 ? Loc.T("CB.NewProduct") : Loc.T("CB.EditProduct");
        FCode.ItemsSource = Repo.ProductCodes();
        // The kinds are loaded before the fields are filled, so the product's current kind is
        // selected even if it is no longer in the stored list.
        ChargerTypes(product.Kind);
        FCode.Text = product.Code;
        FName.Text = product.Name;
        // A zero price shows an empty box instead of "0". The invariant culture matches how Save
        // parses the price.
        FPrice.Text = product.Price == 0 ? "" : product.Price.ToString(CultureInfo.InvariantCulture);
        FInfo.Text = product.Info;
    }

    /// <summary>
    /// Rebuilds the kind list from Repo and selects aSelectionner. A non-empty value missing from
    /// the list is inserted at the top so it stays selectable. An empty value selects the first
    /// kind, or nothing if the list is empty.
    /// </summary>
    private void ChargerTypes(string aSelectionner)
    {
        var types = Repo.ProductKinds();
        if (aSelectionner.Length > 0 && !types.Contains(aSelectionner)) types.Insert(0, aSelectionner);
        FKind.ItemsSource = types;
        FKind.SelectedItem = types.FirstOrDefault(t => t == aSelectionner) ?? types.FirstOrDefault();
    }

    // ---- Types de produit ----------------------------------------------------

    private void KindAdd_Click(object sender, RoutedEventArgs e)
    {
        PanelNewKind.Visibility = Visibility.Visible;
        TxtKindStatus.Text = "";
        FNewKind.Focus();
    }

    private void KindCancel_Click(object sender, RoutedEventArgs e)
    {
        PanelNewKind.Visibility = Visibility.Collapsed;
        FNewKind.Text = "";
    }

    private void KindConfirm_Click(object sender, RoutedEventArgs e)
    {
        var libelle = FNewKind.Text.Trim();
        // Trimmed labels shorter than two characters are rejected.
        if (libelle.Length < 2) { TxtKindStatus.Text = "Saisissez un libellé."; return; }
        // The duplicate check ignores case, so "licence" is refused when "Licence" already exists.
        if (Repo.ProductKinds().Contains(libelle, StringComparer.OrdinalIgnoreCase))
        { TxtKindStatus.Text = "Ce type existe déjà."; return; }
        Repo.AddProductKind(libelle);
        // Reloading with the new label selects it at once.
        ChargerTypes(libelle);
        PanelNewKind.Visibility = Visibility.Collapsed;
        FNewKind.Text = "";
        TxtKindStatus.Text = "✓ Type ajouté.";
    }

    private void KindDelete_Click(object sender, RoutedEventArgs e)
    {
        // Nothing happens without a selected, non-empty kind. A kind still used by any product is
        // refused and the count is reported.
        if (FKind.SelectedItem is not string libelle || libelle.Length == 0) return;
        var utilisations = Repo.ProductsUsingKind(libelle);
        if (utilisations > 0)
        {
            TxtKindStatus.Text = $"« {libelle} » est utilisé par {utilisations} produit(s) : "
                                + "changez-les de type avant de le supprimer.";
            return;
        }
        // The deletion runs only in the confirmation callback. Reloading with "" then selects the
        // first remaining kind.
        _main.Confirm("Supprimer le type", $"« {libelle} » sera retiré de la liste.", "Supprimer", danger: true,
            onConfirm: () => { Repo.DeleteProductKind(libelle); ChargerTypes(""); TxtKindStatus.Text = "✓ Type supprimé."; });
    }

    // ---- Enregistrement -------------------------------------------------------

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        var code = (FCode.Text ?? "").Trim();
        if (code.Length == 0 || string.IsNullOrWhiteSpace(FName.Text))
        {
            MainWindow.Toast("CrmGUARD", "Code et nom sont obligatoires.", MainWindow.NotifyKind.Error);
            return;
        }
        // The product's own Id is excluded, so saving it again with an unchanged code is not
        // reported as a duplicate.
        var dup = Repo.Products().FirstOrDefault(p => p.Id != _product.Id
                                                      && p.Code.Equals(code, StringComparison.OrdinalIgnoreCase));
        if (dup != null)
        {
            MainWindow.Toast("CrmGUARD", $"Le code « {code} » est déjà utilisé par « {dup.Name} ».",
                MainWindow.NotifyKind.Error);
            return;
        }
        // These assignments change the caller's Product instance directly.
        _product.Code = code;
        _product.Name = FName.Text.Trim();
        _product.Kind = (FKind.SelectedItem as string) ?? "";
        // Spaces are stripped and a comma becomes a point before the invariant parse, so "1
        // 234,50" becomes "1234.50" and parses to 1234.50. Text that does not parse is saved as 0.
        var prix = FPrice.Text.Trim().Replace(" ", "").Replace(',', '.');
        _product.Price = decimal.TryParse(prix, NumberStyles.Number, CultureInfo.InvariantCulture, out var p) ? p : 0m;
        _product.Info = FInfo.Text.Trim();
        Repo.SaveProduct(_product);
        // The callback runs only after a successful save. A failed validation keeps the form open.
        _onDone();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => _onDone();
}
