/*
 * Edits one Contact given by the caller, shown inside the main window's content area. The
 * constructor copies its fields into the form, and for an unsaved contact (Id 0) it shows the
 * new-contact title and hides Delete. Save writes the trimmed values back onto the same instance,
 * stores it with Repo.SaveContact, then calls onDone. Back and a confirmed delete also call
 * onDone, leaving the caller to decide where to go next.
 */
using System.Windows;
using System.Windows.Controls;
using SalesGUARD.Models;
using SalesGUARD.Services;

namespace SalesGUARD.Views;

/// <summary>Édition d'un contact, affichée dans le conteneur principal plutôt que dans une fenêtre à part.</summary>
public partial class ContactEditView : UserControl
{
    private readonly MainWindow _main;
    private readonly Contact _contact;
    private readonly Action _onDone;

    public ContactEditView(MainWindow main, Contact contact, string? clientName, Action onDone)
    {
        InitializeComponent();
        _main = main;
        _contact = contact;
        _onDone = onDone;

        TxtTitle.Text = contact.Id == 0 ? Loc.T("CB.NewContact") : contact.Name;
        TxtSubtitle.Text = string.IsNullOrWhiteSpace(clientName) ? "" : Loc.T("CB.At") + clientName;
        FName.Text = contact.Name;
        FRole.Text = contact.Role;
        FEmail.Text = contact.Email;
        FPhone.Text = contact.Phone;
        FMobile.Text = contact.Mobile;
        FLinkedIn.Text = contact.LinkedIn;
        BtnDelete.Visibility = contact.Id == 0 ? Visibility.Collapsed : Visibility.Visible;
        FName.Focus();
    }

    private void Back_Click(object sender, RoutedEventArgs e) => _onDone();

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // The check runs before any field is copied, so a rejected save leaves the contact object
        // unchanged.
        if (string.IsNullOrWhiteSpace(FName.Text))
        {
            ShowError("Le nom est obligatoire.");
            return;
        }

        // The values are written onto the caller's instance before saving, so it already holds the
        // edits if SaveContact throws.
        _contact.Name = FName.Text.Trim();
        _contact.Role = FRole.Text.Trim();
        _contact.Email = FEmail.Text.Trim();
        _contact.Phone = FPhone.Text.Trim();
        _contact.Mobile = FMobile.Text.Trim();
        _contact.LinkedIn = FLinkedIn.Text.Trim();

        try
        {
            Repo.SaveContact(_contact);
            _onDone();
        }
        catch (Exception ex)
        {
            ShowError("Erreur d'enregistrement : " + ex.Message);
        }
    }

    private void Delete_Click(object sender, RoutedEventArgs e) => _main.Confirm(
        "Supprimer le contact", "« " + _contact.Name + " » sera retiré de la fiche.",
        "Supprimer", true, () =>
        {
            // Runs only once the user has confirmed, and passes both the Id and the name to the
            // repository.
            Repo.DeleteContact(_contact.Id, _contact.Name);
            _onDone();
        });

    private void ShowError(string message)
    {
        TxtError.Text = message;
        TxtError.Visibility = Visibility.Visible;
    }
}
