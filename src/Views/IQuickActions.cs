namespace SalesGUARD.Views;

/// <summary>
/// Raccourcis de la fenêtre principale exposés aux onglets.
/// </summary>
public interface IQuickActions
{
    /// <summary>Place le curseur dans la recherche de l'onglet affiché ; retourne false s'il n'y en a pas.</summary>
    bool FocusSearch();
    /// <summary>Ajoute un élément dans l'onglet affiché ; retourne false s'il n'y en a pas.</summary>
    bool NewItem();
    /// <summary>Revient à la liste depuis une fiche ouverte ; retourne false s'il n'y a rien à quitter.</summary>
    bool GoBack();
}
