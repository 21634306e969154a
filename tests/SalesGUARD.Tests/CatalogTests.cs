/*
 * Checks repository behaviour for tasks, the product catalogue, the history log and company
 * identity on the test database provided by DbTest. Each test creates its own rows through Repo or
 * TestDb. It then asserts on the lists read back, on the history entries written as a side effect,
 * and, for the company, on rendered invoice HTML.
 */
using Microsoft.Data.Sqlite;
using SalesGUARD.Models;
using SalesGUARD.Services;
using Xunit;

namespace SalesGUARD.Tests;

public class CatalogTests : DbTest
{
    [Fact]
    public void Tasks_OrderedTickedEditedAndDeleted()
    {
        // Tasks are expected overdue first, then by due date, with undated tasks last: yesterday,
        // then in five days, then none.
        var acme = TestDb.Client("Acme");
        var sansDate = new TaskItem { Title = "Sans date" };
        var tard = new TaskItem { Title = "Plus tard", DueDate = DateTime.Today.AddDays(5), ClientId = acme.Id };
        var retard = new TaskItem { Title = "En retard", DueDate = DateTime.Today.AddDays(-1), Priority = "Haute" };
        foreach (var t in new[] { sansDate, tard, retard }) Repo.SaveTask(t);

        Assert.Equal(new[] { "En retard", "Plus tard", "Sans date" }, Repo.Tasks().Select(t => t.Title));
        Assert.True(Repo.Tasks()[0].Overdue);
        Assert.Equal("Acme", Repo.Tasks()[1].ClientName);

        // A finished task leaves the default list but stays in Tasks(true), sorted last and no
        // longer flagged overdue despite its past date.
        Repo.SetTaskDone(retard.Id, true, retard.Title);
        Assert.Equal(2, Repo.Tasks().Count);
        var toutes = Repo.Tasks(true);
        Assert.Equal("En retard", toutes[^1].Title);
        Assert.False(toutes[^1].Overdue);

        tard.Title = "Relance"; Repo.SaveTask(tard);
        Repo.DeleteTask(sansDate.Id, sansDate.Title);
        Assert.Equal(new[] { "Relance" }, Repo.Tasks().Select(t => t.Title));
        // The latest history entry records the deletion, with entity and action labels in French.
        Assert.Equal(("tâche", "suppression"), (Repo.History(1)[0].Entity, Repo.History(1)[0].Action));
    }

    [Fact]
    public void Products_SavedWithKindsAndDeletedFromOpportunities()
    {
        // Kinds are trimmed and deduplicated. " Licence " is stored as Licence, the second Audit
        // adds neither a kind nor a second history entry, and the list comes back sorted.
        Repo.AddProductKind(" Licence ");
        Repo.AddProductKind("Audit");
        Repo.AddProductKind("Audit");
        Assert.Equal(new[] { "Audit", "Licence" }, Repo.ProductKinds());
        Assert.Equal(1, TestDb.Scalar("SELECT COUNT(*) FROM history WHERE entity = 'type de produit' AND detail = 'Audit'"));

        var p = new Product { Code = "EG", Name = "EntraGUARD", Kind = "Licence", Price = 4500.5m };
        // Saving the same product twice updates it instead of adding a row. Display joins the name
        // and the kind with an em dash.
        Repo.SaveProduct(p);
        p.Price = 4600; Repo.SaveProduct(p);
        Assert.Equal((4600m, "EntraGUARD — Licence"), (Repo.Products().Single().Price, Repo.Products().Single().Display));
        Assert.Equal(new[] { "EG" }, Repo.ProductCodes());
        // Product codes are unique in the database, so a duplicate code surfaces as a
        // SqliteException.
        Assert.Throws<SqliteException>(() => Repo.SaveProduct(new Product { Code = "EG", Name = "Doublon" }));

        Assert.Equal(1, Repo.ProductsUsingKind("Licence"));
        Repo.DeleteProductKind("Audit");
        Assert.Equal(new[] { "Licence" }, Repo.ProductKinds());

        var o = new Opportunity { ClientId = TestDb.Client("Acme").Id, Title = "Vente", ProductId = p.Id };
        Repo.SaveOpportunity(o);
        // Deleting a product that an opportunity uses keeps the opportunity and clears its
        // ProductId.
        Repo.DeleteProduct(p.Id, p.Display);
        Assert.Empty(Repo.Products());
        Assert.Null(Repo.GetOpportunity(o.Id)!.ProductId);
    }

    [Fact]
    public void History_NewestFirstLimitedAndFilteredByClient()
    {
        var acme = TestDb.Client("Acme");
        var beta = TestDb.Client("Beta");
        acme.Sector = "IT"; Repo.SaveClient(acme);
        Repo.SaveTask(new TaskItem { Title = "Appeler" });

        // Newest first: the task, the Acme edit, then the two client creations, Beta before Acme.
        // Exactly four entries are expected.
        var tout = Repo.History(1000);
        Assert.Equal(new[] { "tâche", "client", "client", "client" }, tout.Select(h => h.Entity));
        Assert.Equal("Appeler", Repo.History(1).Single().Detail);
        // Filtering by client keeps only that client's entries, still newest first.
        Assert.Equal(new[] { "modification", "création" }, Repo.History(200, acme.Id).Select(h => h.Action));
        Assert.Equal("Beta", Repo.History(200, beta.Id).Single().Detail);
    }

    [Fact]
    public void MyDetails_CompanyIdentityIsSavedAndPrinted()
    {
        var c = Repo.GetCompany();
        c.Name = "Ma Société"; c.LegalForm = "SRL"; c.Address = "Rue 2"; c.PostalCode = "1050"; c.City = "Ixelles";
        c.Country = "Belgique"; c.Iban = "BE71 0961 2345 6769"; c.Bic = "GKCCBEBB"; c.Bank = "Belfius";
        c.LegalFooter = "Conditions générales au verso."; c.Capital = "18 550 €"; c.Email = "a@b.be";
        Repo.SaveCompany(c);

        var lu = Repo.GetCompany();
        Assert.Equal(("SRL", "BE71 0961 2345 6769", "Conditions générales au verso."), (lu.LegalForm, lu.Iban, lu.LegalFooter));
        // AddressLine separates street, postal code with city, and country with commas.
        Assert.Equal("Rue 2, 1050 Ixelles, Belgique", lu.AddressLine);
        // The rendered sample invoice must show the legal form after the name, the BIC with the
        // bank name, and the share capital.
        var html = InvoiceRenderer.Render(lu, InvoiceRenderer.Sample(lu));
        Assert.Contains("Ma Société SRL", html);
        Assert.Contains("BIC GKCCBEBB · Belfius", html);
        Assert.Contains("Capital 18 550 €", html);
        Assert.Equal(("société", "Ma Société"), (Repo.History(1)[0].Entity, Repo.History(1)[0].Detail));
    }
}
