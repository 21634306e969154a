/*
 * Lists products with a kind filter, a text search and paging. Once the control is loaded,
 * products are read from Repo into a Pager. Each filter change applies a new predicate to that
 * loaded list without reading Repo again, and Show displays the current page and the navigation
 * state. The _loading flag silences handlers while controls are set from code. Adding and editing
 * open ProductEditView, whose callback navigates back to "products". Deleting asks for
 * confirmation, then reloads the list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SalesGUARD.Models;
using SalesGUARD.Services;

namespace SalesGUARD.Views;

public partial class ProductsView : UserControl
{
    private readonly MainWindow _main;
    private const string TOUS = "Tous";

    public ProductsView(MainWindow main)
    {
        _main = main;
        InitializeComponent();
        // The combo boxes are filled only when the control loads. Until then _loading stays true,
        // so selections made here cannot filter before the pager has data.
        Loaded += (_, _) =>
        {
            // TOUS is placed first as the entry that stands for all kinds.
            FKind.ItemsSource = new[] { TOUS }.Concat(Repo.ProductKinds()).ToList();
            FKind.SelectedIndex = 0;
            FPageSize.ItemsSource = new[] { 25, 50, 100, 200 };
            FPageSize.SelectedItem = _pager.PageSize;
            _loading = false;
            Reload();
        };
    }

    private readonly Pager<Product> _pager = new();
    /// <summary>
    /// Starts true so that handlers firing during initialization do nothing.
    /// </summary>
    private bool _loading = true;

    private void Reload()
    {
        if (_loading) return;
        try
        {
            _pager.SetSource(Repo.Products());
            ApplyAndShow();
        }
        catch (Exception ex)
        {
            MainWindow.Toast("CrmGUARD", Loc.T("CB.ErrorPrefix") + ex.Message, MainWindow.NotifyKind.Error);
        }
    }

    private void ApplyAndShow()
    {
        var q = FSearch.Text?.Trim() ?? "";
        var kind = (FKind.SelectedItem as string) ?? TOUS;
        // Kinds must match exactly. The search matches a substring of the name or the code,
        // ignoring case, so "ab" matches the code "AB-12". An empty search keeps every product of
        // the chosen kind.
        _pager.Apply(p => (kind == TOUS || p.Kind == kind)
                          && (q.Length == 0
                              || p.Name.Contains(q, StringComparison.OrdinalIgnoreCase)
                              || p.Code.Contains(q, StringComparison.OrdinalIgnoreCase)));
        Show();
    }

    private void Show()
    {
        Grid.ItemsSource = _pager.Page();
        TxtPage.Text = _pager.Summary("produit", "produits");
        BtnPrev.IsEnabled = _pager.HasPrev;
        BtnNext.IsEnabled = _pager.HasNext;
    }

    private void Filter_Changed(object s, TextChangedEventArgs e) { if (!_loading) ApplyAndShow(); }
    private void FilterSel_Changed(object s, SelectionChangedEventArgs e) { if (!_loading) ApplyAndShow(); }
    private void Reset_Click(object s, RoutedEventArgs e)
    {
        // Raising _loading lets both resets happen without their handlers, leaving a single
        // refresh at the end.
        _loading = true;
        FSearch.Text = "";
        FKind.SelectedIndex = 0;
        _loading = false;
        ApplyAndShow();
    }
    private void Prev_Click(object s, RoutedEventArgs e) { _pager.Prev(); Show(); }
    private void Next_Click(object s, RoutedEventArgs e) { _pager.Next(); Show(); }

    private void PageSize_Changed(object s, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        // A new page size restarts at the first page.
        if (FPageSize.SelectedItem is int n) { _pager.PageSize = n; _pager.First(); Show(); }
    }

    /// <summary>
    /// Both save and cancel in the editor return through this callback to the products view.
    /// </summary>
    private void Add_Click(object s, RoutedEventArgs e) =>
        _main.ShowView(new ProductEditView(_main, new Product(), () => _main.Navigate("products")));

    private void Edit_Click(object s, RoutedEventArgs e) => Edit();
    private void Grid_DoubleClick(object s, MouseButtonEventArgs e) => Edit();

    private void Edit()
    {
        if (Grid.SelectedItem is not Product p) return;
        _main.ShowView(new ProductEditView(_main, p, () => _main.Navigate("products")));
    }

    private void Delete_Click(object s, RoutedEventArgs e)
    {
        if (Grid.SelectedItem is not Product p) return;
        MainWindow.Ask("Supprimer le produit",
            $"« {p.Display} » sera supprimé. Les opportunités et abonnements liés perdront la référence produit.",
            "Supprimer", danger: true, onConfirm: () =>
            {
                // Reload reads the products from Repo again, so the removed product leaves the
                // grid.
                Repo.DeleteProduct(p.Id, p.Display);
                Reload();
            });
    }
}
