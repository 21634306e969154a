/*
 * Shows the assembly version, the .NET runtime and operating system, and the database path. It
 * also lets the user edit the application name and slogan kept on the company record. The
 * constructor fills the labels and loads both texts, and the click handler saves them through Repo
 * before asking the main window to reapply its branding.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SalesGUARD.Models;
using SalesGUARD.Services;

namespace SalesGUARD.Views
{
    // === À propos ===========================================================
    // Identité, environnement d'exécution, et personnalisation des libellés affichés (nom / slogan).
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
            var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string s = ver is null ? "1.0" : $"{ver.Major}.{ver.Minor}.{ver.Build}";
            TxtVersion.Text = "Version " + s;
            TxtRuntime.Text = ".NET " + Environment.Version + " · " + Environment.OSVersion;
            try { TxtDbPath.Text = Loc.T("CB.DbPrefix") + Db.DbPath; } catch { TxtDbPath.Text = ""; }
            // If the company cannot be read, the name and slogan fields stay empty and no error is
            // shown.
            try { var co = Repo.GetCompany(); FAppName.Text = co.AppName; FAppSlogan.Text = co.AppSlogan; } catch { }
        }

        private void ApplyBranding_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var c = Repo.GetCompany(); c.AppName = (FAppName.Text ?? "").Trim(); c.AppSlogan = (FAppSlogan.Text ?? "").Trim();
                Repo.SaveCompany(c);
                if (Application.Current.MainWindow is MainWindow mw) mw.ApplyBranding();
                TxtPersResult.Text = Loc.T("PERS.Saved");
            }
            catch (Exception ex) { MainWindow.Toast("CrmGUARD", Loc.T("CB.ErrorPrefix") + ex.Message, MainWindow.NotifyKind.Error); }
        }
    }
}
