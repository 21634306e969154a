/*
 * Edit form for one opportunity. The constructor fills the combos and fields from the given
 * object. Save_Click validates the input, writes every field back onto that same object, persists
 * it through Repo and then calls the onDone callback; Cancel_Click calls that callback without
 * saving. Product_Changed, ResetAmount_Click and MajCatalogue share _chargement and _prixPrecedent
 * to keep the amount in step with the chosen product's catalogue price without overwriting an
 * amount typed by hand. Moving the stage to "Gagné" on save also asks AutoInvoice for a draft
 * invoice.
 */
using System.Windows;
using System.Windows.Controls;
using SalesGUARD.Services;

namespace SalesGUARD.Views;

public partial class OpportunityEditView : UserControl
{
    private readonly SalesGUARD.Models.Opportunity _opp;
    private readonly Action _onDone;
    public OpportunityEditView(MainWindow main, SalesGUARD.Models.Opportunity opp, bool lockClient, Action onDone)
    {
        InitializeComponent();
        _opp = opp;
        _onDone = onDone;
        TxtTitle.Text = opp.Id == 0 ? Loc.T("CB.NewOpportunity") : Loc.T("CB.EditOpportunity");
        FClient.ItemsSource = Repo.Clients("", "", "", "");
        // Set while the saved product is restored, so the SelectionChanged handler does not treat
        // loading as a user choice and rewrite the amount.
        _chargement = true;
        FProduct.ItemsSource = Repo.Products();
        FStage.ItemsSource = SalesGUARD.Models.Stages.All;
        if (opp.ClientId != 0) FClient.SelectedValue = opp.ClientId;
        // The client can be changed unless the caller locks it and one is already set; a new
        // opportunity with ClientId 0 always stays selectable.
        FClient.IsEnabled = !lockClient || opp.ClientId == 0;
        if (opp.ProductId.HasValue) FProduct.SelectedValue = opp.ProductId.Value;
        FTitle.Text = opp.Title;
        FStage.SelectedItem = opp.Stage;
        // A zero amount shows as an empty box, which Product_Changed treats as free to fill with a
        // catalogue price.
        FAmount.Text = opp.Amount == 0 ? "" : opp.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
        _chargement = false;
        // Remembers the restored product's price, or -1 if there is none, so a later product
        // change can tell whether the amount still equals it.
        _prixPrecedent = (FProduct.SelectedItem as SalesGUARD.Models.Product)?.Price ?? -1;
        MajCatalogue();
        FProbability.Text = opp.Probability.ToString();
        FCloseDate.SelectedDate = opp.CloseDate;
        FNotes.Text = opp.Notes;
        FInfo.Text = opp.Info;
    }

    private bool _chargement;
    private decimal _prixPrecedent = -1;

    /// <summary>Choisir un produit reprend son prix catalogue. On n'écrase le montant que s'il est encore vide ou identique à l'ancien
    /// prix catalogue — on ne touche jamais à un montant personnalisé.</summary>
    private void Product_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (_chargement || FAmount == null) return;
        var prod = FProduct.SelectedItem as SalesGUARD.Models.Product;
        var txt = FAmount.Text.Trim();
        var montant = ParseDecimal(txt);
        // Example: with the previous product at 100 and an amount of "100", switching to a product
        // at 150 sets 150; an amount of "120" is kept.
        if (prod != null && prod.Price > 0 && (txt.Length == 0 || montant == _prixPrecedent))
            FAmount.Text = prod.Price.ToString(System.Globalization.CultureInfo.InvariantCulture);
        _prixPrecedent = prod?.Price ?? -1;
        MajCatalogue();
    }

    /// <summary>Reprend le prix catalogue du produit choisi, pour retrouver un montant écrasé à la main.</summary>
    private void ResetAmount_Click(object sender, RoutedEventArgs e)
    {
        if (FProduct.SelectedItem is not SalesGUARD.Models.Product prod || prod.Price <= 0) return;
        FAmount.Text = prod.Price.ToString(System.Globalization.CultureInfo.InvariantCulture);
        MajCatalogue();
    }

    private void MajCatalogue()
    {
        if (FProduct.SelectedItem is not SalesGUARD.Models.Product prod)
        {
            TxtCatalogue.Text = "";
            BtnCatalogue.IsEnabled = false;
            return;
        }
        if (prod.Price <= 0)
        {
            TxtCatalogue.Text = $"« {prod.Name} » n'a pas de prix catalogue — renseignez-le dans Produits pour qu'il soit repris automatiquement.";
            BtnCatalogue.IsEnabled = false;
            return;
        }
        BtnCatalogue.IsEnabled = true;
        var montant = ParseDecimal(FAmount.Text);
        // An empty or unreadable amount parses to 0 and is not flagged as custom.
        TxtCatalogue.Text = $"Prix catalogue : {prod.Price:N2} €" +
                            (montant != prod.Price && montant != 0 ? "  ·  montant personnalisé pour cette opportunité" : "");
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        if (FClient.SelectedValue is not int clientId) { MainWindow.Toast("CrmGUARD", Loc.T("CB.SelectClient"), MainWindow.NotifyKind.Error); return; }
        if (string.IsNullOrWhiteSpace(FTitle.Text)) { MainWindow.Toast("CrmGUARD", Loc.T("CB.TitleRequired"), MainWindow.NotifyKind.Error); return; }

        // Captured before the fields overwrite _opp, so the invoice draft is only made on a
        // transition into "Gagné", not when a won deal is saved again.
        var ancienStage = _opp.Stage;
        _opp.ClientId = clientId;
        _opp.ProductId = FProduct.SelectedValue as int?;
        _opp.Title = FTitle.Text.Trim();
        _opp.Stage = FStage.SelectedItem as string ?? "Lead";
        _opp.Amount = ParseDecimal(FAmount.Text);
        // Unreadable text gives 50 and the result is clamped, so "150" saves as 100.
        _opp.Probability = Math.Clamp(ParseInt(FProbability.Text, 50), 0, 100);
        _opp.CloseDate = FCloseDate.SelectedDate;
        _opp.Notes = FNotes.Text.Trim();
        _opp.Info = FInfo.Text.Trim();
        Repo.SaveOpportunity(_opp);

        // Passage à « Gagné » : on crée aussitôt le brouillon de facture, pour ne pas oublier de la faire.
        if (_opp.Stage == "Gagné" && ancienStage != "Gagné")
        {
            var invoiceId = AutoInvoice.OnOpportunityWon(_opp.Id);
            if (invoiceId != null)
                MainWindow.Toast("Facturation automatique",
                    $"Un brouillon de facture a été créé pour « {_opp.Title} ».\nRetrouvez-le dans Factures pour le compléter et l'émettre.",
                    MainWindow.NotifyKind.Info);
        }
        _onDone();
    }

    /// <summary>Montant tolerant : accepte le point ou la virgule, et l'espace des milliers.</summary>
    private static decimal ParseDecimal(string s)
    {
        // Example: "1 234,50" becomes "1234.50" and parses to 1234.50; any text that still fails
        // to parse gives 0.
        s = s.Trim().Replace(" ", "").Replace(',', '.');
        return decimal.TryParse(s, System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0;
    }
    private static int ParseInt(string s, int fallback) => int.TryParse(s.Trim(), out var i) ? i : fallback;
    private void Cancel_Click(object sender, RoutedEventArgs e) => _onDone();
}
