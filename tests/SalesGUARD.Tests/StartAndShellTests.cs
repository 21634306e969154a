/*
 * Covers start-up steps, branding from the company record, the language switch and translation
 * lookup, and the Pager used by list views. Language tests go through the shared Loc.I instance,
 * which writes the chosen code to lang.txt in the settings folder, and the Loc.T and Loc.Ref calls
 * after each switch check its effect. The Pager test drives one instance through page moves, a
 * page-size change and filters, checking that the page index stays inside the page count.
 */
using SalesGUARD.Models;
using SalesGUARD.Services;
using SalesGUARD.Views;
using Xunit;

namespace SalesGUARD.Tests;

public class StartAndShellTests : DbTest
{
    [Fact]
    public void Start_MigratesTwiceBacksUpAndReturnsItsClients()
    {
        TestDb.Client("Acme");
        // The base is already migrated by DbTest, so a second migration must keep the client.
        Db.Migrate();
        var backup = Db.AutoBackup();
        Assert.True(File.Exists(backup));
        Assert.StartsWith(Db.BackupFolder, backup);
        // With no application name saved, the brand name is the fallback passed in.
        Assert.Equal("CrmGUARD", Repo.GetCompany().BrandName("CrmGUARD"));
        Assert.Equal("Acme", Assert.Single(Repo.Clients()).Name);
    }

    [Fact]
    public void About_BrandNameAndSloganFollowTheCompanyRecord()
    {
        var c = Repo.GetCompany();
        // The name is trimmed, and a slogan made only of spaces falls back to the default.
        c.AppName = "  MonCRM "; c.AppSlogan = "   ";
        Repo.SaveCompany(c);
        var lu = Repo.GetCompany();
        Assert.Equal("MonCRM", lu.BrandName("CrmGUARD"));
        Assert.Equal("Le CRM", lu.BrandSlogan("Le CRM"));
    }

    [Fact]
    public void Shell_LanguageSwitchIsSavedAndTranslates()
    {
        Loc.I.SetLang("fr");
        Assert.Equal("fr", File.ReadAllText(Path.Combine(TestDb.SettingsDir, "lang.txt")));
        Assert.Equal("Factures", Loc.T("CB.Invoices"));
        Assert.Equal("Payée", Loc.Ref("Payée"));
        // The code is saved in lowercase even when given in capitals.
        Loc.I.SetLang("EN");
        Assert.Equal("en", File.ReadAllText(Path.Combine(TestDb.SettingsDir, "lang.txt")));
        Assert.Equal("Invoices", Loc.T("CB.Invoices"));
        // Ref translates a stored French value such as Payée.
        Assert.Equal("Paid", Loc.Ref("Payée"));
    }

    [Fact]
    public void Loc_FormatsFallsBackAndShowsUnknownKeys()
    {
        Loc.I.SetLang("en");
        Assert.Equal("✓ Invoice F1 issued.", Loc.T("CB.Emitted", "F1"));
        // Trop peu d'arguments : le modèle brut plutôt qu'une exception.
        Assert.Equal("✓ Invoice {0} issued.", Loc.T("CB.Emitted", Array.Empty<object>()));
        Assert.Equal("No.Such.Key", Loc.T("No.Such.Key"));
        // Ref matches case exactly, so lowercase payée is returned unchanged; null gives an empty
        // string.
        Assert.Equal("payée", Loc.Ref("payée"));
        Assert.Equal("", Loc.Ref(null));
    }

    [Fact]
    public void Pager_ClampsPagesAndSummarises()
    {
        var p = new Pager<int> { PageSize = 50 };
        p.SetSource(Enumerable.Range(1, 120));
        // 120 rows in pages of 50 make 3 pages: 50, 50 and 20.
        Assert.Equal(3, p.PageCount);
        p.Next(); p.Next(); p.Next();
        // Next stops at the last page, index 2, however many times it is called.
        Assert.Equal(2, p.PageIndex);
        Assert.Equal(new[] { 101, 120 }, new[] { p.Page().First(), p.Page().Last() });
        Assert.Equal("120 lignes · page 3 sur 3", p.Summary("ligne", "lignes"));

        // La page courante dépasse le nouveau nombre de pages : retour à la dernière.
        p.PageSize = 200;
        // A page size of 200 leaves a single page, so the index goes back to 0.
        Assert.Equal(120, p.Page().Count);
        Assert.Equal(0, p.PageIndex);

        p.Apply(i => i > 500);
        // A filter that matches nothing yields the "Aucun" summary, an empty page and no next
        // page.
        Assert.Equal("Aucun ligne", p.Summary("ligne", "lignes"));
        Assert.Empty(p.Page());
        Assert.False(p.HasNext);
        p.Apply(null);
        // A null filter restores all 120 rows.
        Assert.Equal(120, p.FilteredCount);
    }
}
