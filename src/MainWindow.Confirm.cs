/*
 * Shows in-window confirmation and notification overlays on the main window. The static Ask and
 * Toast methods fall back to standard message boxes when the application's main window is not a
 * MainWindow. Confirm stores the pending callback in _confirmAction, and only the OK handler runs
 * it, after clearing the field and hiding the overlay.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SalesGUARD.Services;

namespace SalesGUARD;

// Confirmation personnalisée (à la place de MessageBox) + notification simple.
public partial class MainWindow
{
    /// <summary>
    /// Holds the callback of the open confirmation. A second Confirm before the user answers
    /// replaces it, so only the latest action can run.
    /// </summary>
    private Action? _confirmAction;

    public void Confirm(string title, string message, string okLabel, bool danger, Action onConfirm)
    {
        _confirmAction = onConfirm;
        ConfirmTitle.Text = title;
        ConfirmMessage.Text = message;
        ConfirmOk.Content = okLabel;
        ConfirmOk.Style = (Style)FindResource(danger ? "DangerButton" : "PrimaryButton");
        ConfirmOverlay.Visibility = Visibility.Visible;
        // Focus goes to Cancel rather than OK, so pressing Enter straight away does not run the
        // action.
        ConfirmCancel.Focus();
    }

    /// <summary>Point d'entrée statique depuis les vues : demande confirmation puis exécute l'action.</summary>
    public static void Ask(string title, string message, string okLabel, bool danger, Action onConfirm)
    {
        if (Application.Current?.MainWindow is MainWindow main)
            main.Confirm(title, message, okLabel, danger, onConfirm);
        else
        {
            // Repli sur les MessageBox simples si la fenêtre principale n'est pas accessible.
            if (MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                onConfirm();
        }
    }

    private void ConfirmCancel_Click(object sender, RoutedEventArgs e)
    {
        ConfirmOverlay.Visibility = Visibility.Collapsed;
        _confirmAction = null;
    }

    private void ConfirmOk_Click(object sender, RoutedEventArgs e)
    {
        // The field is copied and cleared before the call, so the overlay is already closed and no
        // stale action remains, even if the action opens a new confirmation or throws.
        var action = _confirmAction;
        _confirmAction = null;
        ConfirmOverlay.Visibility = Visibility.Collapsed;
        action?.Invoke();
    }

    public enum NotifyKind { Info, Success, Error }

    public void Notify(string title, string message, NotifyKind kind = NotifyKind.Info)
    {
        NotifyTitle.Text = title;
        NotifyMessage.Text = message;
        // Success maps to BrushOk and Error to BrushDanger; Info, or any other value, maps to
        // BrushAccent.
        NotifyDot.Background = (Brush)FindResource(kind switch
        {
            NotifyKind.Success => "BrushOk",
            NotifyKind.Error => "BrushDanger",
            _ => "BrushAccent"
        });
        NotifyOverlay.Visibility = Visibility.Visible;
        NotifyOk.Focus();
    }

    public static void Toast(string title, string message, NotifyKind kind = NotifyKind.Info)
    {
        if (Application.Current?.MainWindow is MainWindow main)
            main.Notify(title, message, kind);
        else
            MessageBox.Show(message, title, MessageBoxButton.OK,
                kind == NotifyKind.Error ? MessageBoxImage.Warning : MessageBoxImage.Information);
    }

    private void NotifyOk_Click(object sender, RoutedEventArgs e) =>
        NotifyOverlay.Visibility = Visibility.Collapsed;
}
