/*
 * Edits one client record and lists its contacts, opportunities, invoices, notes and history. The
 * constructor loads the client, or a blank one, fills the pickers and copies the fields into the
 * form. Only a client with a non-zero Id gets enabled tabs and filled child lists. Saving
 * validates the form, writes it back through Repo and then reruns the same load steps. Child
 * editors open through MainWindow.ShowView with a callback that builds a fresh ClientDetailView
 * for the same client on a given tab. The _skipContactNav flag links RefreshChildren to the
 * contact grid's selection handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SalesGUARD.Models;
using SalesGUARD.Services;

namespace SalesGUARD.Views;

public partial class ClientDetailView : UserControl, IQuickActions
{
    private readonly MainWindow _main;
    private Client _client;
    /// <summary>
    /// True only while RefreshChildren rebinds the contact grid, so the selection changes this
    /// causes do not open a contact editor.
    /// </summary>
    private bool _skipContactNav;

    public ClientDetailView(MainWindow main, int? clientId, int tabIndex = 0)
    {
        _main = main;
        InitializeComponent();
        // A null id or a client that Repo cannot find both give a blank Client with Id 0, which
        // the form treats as a new record.
        _client = clientId == null ? new Client() : Repo.GetClient(clientId.Value) ?? new Client();
        FStatus.ItemsSource = ClientStatuses.All;
        FPriority.ItemsSource = Priorities.All;
        FCountry.ItemsSource = Countries.Names;
        LoadClient();
        SetTabsEnabled();
        // Child lists are keyed by client Id, so they are loaded only for a saved client.
        if (_client.Id != 0) RefreshChildren();
        // The requested tab is applied only for a saved client and an index inside the tab count.
        // An unsaved client or an index such as 7 leaves the default tab selected.
        if (_client.Id != 0 && tabIndex > 0 && tabIndex < Tabs.Items.Count) Tabs.SelectedIndex = tabIndex;
    }

    private void LoadClient()
    {
        TxtTitle.Text = _client.Id == 0 ? Loc.T("CB.NewClient") : _client.Name;
        // Empty for a new client. Otherwise it shows the status and the creation date in
        // day/month/year form.
        TxtStatus.Text = _client.Id == 0 ? "" : $"{_client.Status} · {Loc.T("CB.CreatedOn")} {_client.CreatedAt:dd/MM/yyyy}";
        FName.Text = _client.Name;
        FSector.Text = _client.Sector;
        FSize.Text = _client.Size;
        FCountry.Text = _client.Country;
        FVat.Text = _client.Vat;
        FAddress.Text = _client.Address;
        FPostalCode.Text = _client.PostalCode;
        FCity.Text = _client.City;
        FRegistryId.Text = _client.RegistryId;
        FFounded.Text = _client.Founded;
        FLinkedIn.Text = _client.LinkedIn;
        FTags.Text = _client.Tags;
        FInfo.Text = _client.Info;
        FWebsite.Text = _client.Website;
        FStatus.SelectedItem = _client.Status;
        FPriority.SelectedItem = _client.Priority;
        // Deletion needs a saved Id, so the button is hidden for a new client.
        BtnDelete.Visibility = _client.Id == 0 ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>Contacts, opportunités et notes ne concernent qu'un client déjà enregistré.</summary>
    private void SetTabsEnabled()
    {
        bool saved = _client.Id != 0;
        TabContacts.IsEnabled = saved;
        TabOpps.IsEnabled = saved;
        TabInvoices.IsEnabled = saved;
        TabNotes.IsEnabled = saved;
        TabHistory.IsEnabled = saved;
    }

    private void RefreshChildren()
    {
        // Setting ItemsSource and clearing SelectedItem can raise SelectionChanged, which
        // ContactGrid_SelectionChanged ignores while this flag is set.
        _skipContactNav = true;
        GridContacts.ItemsSource = Repo.ContactsFor(_client.Id);
        GridContacts.SelectedItem = null;
        _skipContactNav = false;
        GridOpps.ItemsSource = Repo.Opportunities(null, _client.Id);
        NotesList.ItemsSource = Repo.NotesFor(_client.Id);
        GridHistory.ItemsSource = Repo.History(200, _client.Id);
        var invoices = Repo.Invoices("", "Tous", _client.Id);
        GridInvoices.ItemsSource = invoices;
        // Amount still owed sums only invoices that are neither paid nor cancelled. Totals of 100
        // "Payée", 250 pending and 50 "Annulée" give 250.
        var restant = invoices.Where(f => f.Status != "Payée" && f.Status != "Annulée").Sum(f => f.Total);
        TxtInvoicesSum.Text = invoices.Count == 0 ? "Aucune facture pour ce client."
            : $"{invoices.Count} facture(s) · {restant:N2} € restant dû";
    }

    private void Back_Click(object sender, RoutedEventArgs e) => _main.Navigate("clients");

    public bool FocusSearch() => false;
    public bool NewItem() => false;
    /// <summary>
    /// Handles back navigation itself and returns true after sending the window to the client list.
    /// </summary>
    public bool GoBack()
    {
        _main.Navigate("clients");
        return true;
    }

    private void ShowFormError(string message, Control focus)
    {
        TxtFormError.Text = message;
        TxtFormError.Visibility = Visibility.Visible;
        // Opens the form section so the focused field is visible.
        TglInfo.IsChecked = true;                 // le champ en faute vit dans la Fiche
        focus.Focus();
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        TxtFormError.Visibility = Visibility.Collapsed;
        // Checks run in order, name first and then country, and the first failure stops the save
        // before the client object is touched.
        if (string.IsNullOrWhiteSpace(FName.Text)) { ShowFormError("Le nom est obligatoire.", FName); return; }

        // Pays obligatoire et normalisé : une saisie libre laissait "FR", "France " et "france" coexister.
        var countryRaw = (FCountry.Text ?? "").Trim();
        if (countryRaw.Length == 0) { ShowFormError("Le pays est obligatoire.", FCountry); return; }
        var country = Countries.Normalize(countryRaw);
        // An empty result from Normalize means the entry matched no known country. The form then
        // keeps the raw text and nothing is saved.
        if (string.IsNullOrEmpty(country))
        {
            ShowFormError("Pays inconnu : « " + countryRaw + " ». Choisissez-en un dans la liste.", FCountry);
            return;
        }

        _client.Name = FName.Text.Trim();
        _client.Sector = FSector.Text.Trim();
        _client.Size = FSize.Text.Trim();
        _client.Country = country;
        _client.Vat = FVat.Text.Trim();
        _client.Address = FAddress.Text.Trim();
        _client.PostalCode = FPostalCode.Text.Trim();
        _client.City = FCity.Text.Trim();
        _client.RegistryId = FRegistryId.Text.Trim();
        _client.Founded = FFounded.Text.Trim();
        _client.LinkedIn = FLinkedIn.Text.Trim();
        _client.Tags = FTags.Text.Trim();
        _client.Info = FInfo.Text.Trim();
        _client.Website = FWebsite.Text.Trim();
        // An empty selection falls back to "Prospect" for status and "Normale" for priority.
        _client.Status = FStatus.SelectedItem as string ?? "Prospect";
        _client.Priority = FPriority.SelectedItem as string ?? "Normale";
        try
        {
            Repo.SaveClient(_client);
            // Reloading after the save refreshes the title, the delete button, the tabs and the
            // child lists from _client, so any Id the save gives it takes effect at once.
            LoadClient();
            SetTabsEnabled();
            RefreshChildren();
        }
        catch (Exception ex)
        {
            // Any save failure is reported on the form, focused on the name field. The in-memory
            // client keeps the values already copied in.
            ShowFormError("Erreur d'enregistrement : " + ex.Message, FName);
        }
    }

    private void Delete_Click(object sender, RoutedEventArgs e) =>
        _main.Confirm("Supprimer le client",
            "« " + _client.Name + " » sera supprimé, ainsi que ses contacts, opportunités, abonnements et notes. Cette action est définitive.",
            "Supprimer", true,
            () =>
            {
                // Runs only if the user confirms. The view then leaves for the client list because
                // the record no longer exists.
                Repo.DeleteClient(_client.Id, _client.Name);
                _main.Navigate("clients");
            });

    // ------------------------------------------------------ contacts --
    private void ContactAdd_Click(object sender, RoutedEventArgs e) =>
        OpenContact(new Contact { ClientId = _client.Id });

    private void ContactGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_skipContactNav) return;
        if (e.AddedItems.Count == 0) return;
        // Selecting a row opens that contact at once. When an item is removed and none is added,
        // nothing opens.
        if (e.AddedItems[0] is Contact c) OpenContact(c);
    }

    private void OpenContact(Contact contact)
    {
        // Copying the Id lets the return callback rebuild the detail view from the database on tab
        // index 1.
        int clientId = _client.Id;
        _main.ShowView(new ContactEditView(_main, contact, _client.Name,
            () => _main.ShowView(new ClientDetailView(_main, clientId, 1))));
    }

    // ----------------------------------------------------- factures --
    private void InvoiceAdd_Click(object sender, RoutedEventArgs e) => OuvrirFacture(NouvelleFacture(null));

    private void InvoicesAll_Click(object sender, RoutedEventArgs e) => _main.Navigate("invoices");

    private void InvoiceGrid_DoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (GridInvoices.SelectedItem is not Invoice f) return;
        // Re-reads the invoice so its lines are loaded. If the lookup returns null, the grid row
        // is used as it is.
        OuvrirFacture(Repo.GetInvoice(f.Id) ?? f);       // charge les lignes
    }

    private void OppInvoice_Click(object sender, RoutedEventArgs e)
    {
        if (GridOpps.SelectedItem is not Opportunity opp)
        { MainWindow.Toast("CrmGUARD", "Sélectionnez une opportunité.", MainWindow.NotifyKind.Info); return; }
        OuvrirFacture(NouvelleFacture(opp));
    }

    /// <summary>Brouillon pré-rempli : coordonnées du client + paramètres de l'entreprise.</summary>
    private Invoice NouvelleFacture(Opportunity? origine)
    {
        var c = Repo.GetCompany();
        var f = new Invoice
        {
            ClientId = _client.Id,
            ClientName = _client.Name,
            ClientAddress = string.Join("\n", new[] { _client.Address, $"{_client.PostalCode} {_client.City}".Trim(), _client.Country }
                .Where(x => !string.IsNullOrWhiteSpace(x))),
            ClientVat = _client.Vat,
            Currency = c.Currency,
            VatRate = c.VatRate,
            Date = DateTime.Today,
            DueDate = DateTime.Today.AddDays(c.PaymentDays > 0 ? c.PaymentDays : 30)
        };
        if (origine != null)
        {
            f.OpportunityId = origine.Id;
            f.Reference = origine.Title;
            // Creates a single line from the opportunity's amount. A product name of "Audit" with
            // title "Phase 1" gives the label "Audit — Phase 1". Without a product, the label is
            // just the title.
            f.Lines.Add(new InvoiceLine { Label = origine.ProductName.Length > 0 ? origine.ProductName + " — " + origine.Title : origine.Title, Quantity = 1, UnitPrice = origine.Amount });
        }
        return f;
    }

    private void OuvrirFacture(Invoice f)
    {
        int clientId = _client.Id;
        // The callback reopens this client on tab index 3.
        _main.ShowView(new InvoiceEditView(_main, f,
            () => _main.ShowView(new ClientDetailView(_main, clientId, 3))));
    }

    // ------------------------------------------------- opportunités --
    private void OppAdd_Click(object sender, RoutedEventArgs e)
    {
        int clientId = _client.Id;
        // The new opportunity is bound to this client, and the callback returns to tab index 2.
        _main.ShowView(new OpportunityEditView(_main, new Opportunity { ClientId = clientId }, true,
            () => _main.ShowView(new ClientDetailView(_main, clientId, 2))));
    }

    private void OppEdit_Click(object sender, RoutedEventArgs e) => EditOpp();
    private void OppGrid_DoubleClick(object sender, MouseButtonEventArgs e) => EditOpp();

    private void EditOpp()
    {
        if (GridOpps.SelectedItem is not Opportunity o) return;
        int clientId = _client.Id;
        _main.ShowView(new OpportunityEditView(_main, o, true,
            () => _main.ShowView(new ClientDetailView(_main, clientId, 2))));
    }

    private void OppDelete_Click(object sender, RoutedEventArgs e)
    {
        if (GridOpps.SelectedItem is not Opportunity o) return;
        _main.Confirm("Supprimer l'opportunité", "« " + o.Title + " » sera supprimée du pipeline.",
            "Supprimer", true,
            () =>
            {
                Repo.DeleteOpportunity(o.Id, o.Title);
                // Runs after confirmation and refreshes the lists so the deleted opportunity
                // disappears while the view stays open.
                RefreshChildren();
            });
    }

    // ------------------------------------------------------- notes --
    private void NoteAdd_Click(object sender, RoutedEventArgs e)
    {
        string text = TxtNewNote.Text.Trim();
        // Blank or whitespace-only notes are ignored, and the text box is left as typed.
        if (text.Length == 0) return;
        Repo.AddNote(_client.Id, text);
        TxtNewNote.Text = "";
        RefreshChildren();
    }

    private void NoteDelete_Click(object sender, RoutedEventArgs e)
    {
        // The note id is carried in the button's Tag. A tag that is not an int makes the click do
        // nothing.
        if (sender is Button { Tag: int id })
        {
            Repo.DeleteNote(id);
            RefreshChildren();
        }
    }
}
