/*
 * Splash window that shows the assembly version as major.minor.build and, if the company record
 * has a non-blank app name, uses that name as the brand. Errors while reading it are ignored.
 */
using System;
using System.Reflection;
using System.Windows;
using SalesGUARD.Services;

namespace SalesGUARD;

public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
        var v = Assembly.GetExecutingAssembly().GetName().Version;
        TxtVersion.Text = v is null ? "" : $"Version {v.Major}.{v.Minor}.{v.Build}";

        // Nom personnalisé de la société, s'il est défini
        try
        {
            var name = Repo.GetCompany().AppName?.Trim() ?? "";
            if (name.Length > 0) TxtBrand.Text = name;
        }
        catch { }
    }
}
