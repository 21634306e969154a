/*
 * Applies the saved culture, shows the splash window, then creates the main window and closes the
 * splash once the main window first renders.
 */
using System.Windows;
using SalesGUARD.Services;

namespace SalesGUARD;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Applique la langue mémorisée
        Loc.ApplyCulture(Loc.I.Lang);

        var splash = new SplashWindow();
        splash.Show();

        var main = new MainWindow();
        MainWindow = main;
        // ContentRendered waits for the first rendered frame, so the splash stays visible while
        // the main window builds its content.
        main.ContentRendered += (_, _) =>
        {
            splash.Close();
            main.Activate();
        };
        main.Show();
    }
}
