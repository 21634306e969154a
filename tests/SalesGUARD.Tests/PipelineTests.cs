/*
 * Covers the dashboard figures and the automatic creation of draft invoices from won opportunities
 * and due subscriptions. The Facturation helper writes the company's billing switch, trigger and a
 * 15-day payment term before a test builds its clients and opportunities, because AutoInvoice
 * reads those settings when it runs. Tests move an opportunity to Gagné first and then call
 * AutoInvoice, and they call it a second time to check that each event yields at most one draft.
 */
using SalesGUARD.Models;
using SalesGUARD.Services;
using Xunit;

namespace SalesGUARD.Tests;

public class PipelineTests : DbTest
{
    /// <summary>
    /// PaymentDays is fixed at 15 so due dates of generated drafts can be checked as today plus 15.
    /// </summary>
    private static void Facturation(bool auto, string declencheur)
    {
        var co = Repo.GetCompany();
        co.AutoInvoicing = auto; co.InvoiceTrigger = declencheur; co.PaymentDays = 15;
        Repo.SaveCompany(co);
    }

    private static Opportunity Opp(Client c, string titre, string etape, decimal montant, int? produit = null)
    {
        var o = new Opportunity { ClientId = c.Id, Title = titre, Stage = etape, Amount = montant, ProductId = produit };
        Repo.SaveOpportunity(o);
        return o;
    }

    [Fact]
    public void Dashboard_KpisCountClientsPipelineAndWins()
    {
        var acme = TestDb.Client("Acme", "Actif");
        TestDb.Client("Beta");
        var p = new Product { Code = "EG", Name = "EntraGUARD", Kind = "Licence", Price = 100 };
        Repo.SaveProduct(p);
        Opp(acme, "Ouverte", Stages.Proposition, 1000);
        Opp(acme, "Gagnée", Stages.Gagne, 500, p.Id);
        Opp(acme, "Perdue", Stages.Perdu, 300);
        var ancienne = Opp(acme, "Gagnée l'an dernier", Stages.Gagne, 50);
        // Moving updated_at back a year and a month puts this win in an earlier year and outside
        // the 12-month chart, so its 50 must not be counted anywhere.
        TestDb.Sql("UPDATE opportunities SET updated_at = @d WHERE id = @i;",
            ("@d", DateTime.Now.AddYears(-1).AddMonths(-1)), ("@i", ancienne.Id));

        var k = Repo.Kpis();

        // Both clients are counted, but only Acme has status Actif.
        Assert.Equal((2, 1), (k.ClientsTotal, k.ClientsActive));
        // Won and lost opportunities are left out of the pipeline, leaving the single Proposition
        // at 1000.
        Assert.Equal((1, 1000m), (k.PipelineCount, k.PipelineAmount));
        // Only the 500 win made now counts for the year and the month; the old 50 win is excluded
        // by its date.
        Assert.Equal((500m, 500m), (k.WonYear, k.WonMonth));
        Assert.Equal(500m, Assert.Single(k.WonByProduct, x => x.Key == "EntraGUARD").Value);
        // The only win without a product is the old one, so no "Sans produit" bucket appears.
        Assert.DoesNotContain("Sans produit", k.WonByProduct.Keys);
        Assert.Equal(12, k.MonthlyWon.Count);
        // The last of the twelve entries is the current month, labelled MM/yy.
        Assert.Equal((DateTime.Today.ToString("MM/yy"), 500m), k.MonthlyWon[^1]);
        Assert.Equal(500m, k.MonthlyWon.Sum(m => m.Amount));
    }

    [Fact]
    public void Dashboard_KpisOfAnEmptyBaseStillGiveTwelveMonths()
    {
        var k = Repo.Kpis();
        // On an empty base the figures are zero and the chart still has its twelve months.
        Assert.Equal(0m, k.PipelineAmount + k.WonYear);
        Assert.Equal(12, k.MonthlyWon.Count);
        Assert.All(k.MonthlyWon, m => Assert.Equal(0m, m.Amount));
    }

    [Fact]
    public void Pipeline_DropOnWonCreatesOneDraftInvoice()
    {
        Facturation(true, "opportunite");
        var acme = TestDb.Client("Acme");
        var o = Opp(acme, "Audit AD", Stages.Negociation, 3200);

        // The stage change comes first because OnOpportunityWon produces a draft only for an
        // opportunity already at Gagné.
        Repo.SetStage(o.Id, Stages.Gagne, o.Title);
        var f = AutoInvoice.OnOpportunityWon(o.Id);

        Assert.NotNull(f);
        var lue = Repo.GetInvoice(f!.Id)!;
        Assert.Equal((InvoiceStatuses.Brouillon, "Acme", o.Id), (lue.Status, lue.ClientName, lue.OpportunityId));
        // The draft's due date follows the 15 payment days set by Facturation.
        Assert.Equal(DateTime.Today.AddDays(15), lue.DueDate);
        Assert.Equal("Audit AD", Assert.Single(lue.Lines).Label);
        Assert.Equal(3200m, lue.SubTotal);
        Assert.Equal(Stages.Gagne, Repo.GetOpportunity(o.Id)!.Stage);
        Assert.Contains(Repo.History(5), h => h.Action == "changement d'étape" && h.Detail == "Audit AD → Gagné");
        // The CSV export shows the new stage Gagné in the opportunity's row.
        Assert.Contains("Acme;Audit AD;;Gagné;3200;50%", Repo.OpportunitiesCsv());
    }

    [Fact]
    public void OpportunityEditor_WonWithProductGivesOneDraftNeverTwo()
    {
        Facturation(true, "les-deux");
        var acme = TestDb.Client("Acme");
        var p = new Product { Code = "AG", Name = "AdGUARD", Kind = "Audit", Price = 1200 };
        Repo.SaveProduct(p);
        var o = Opp(acme, "Audit", Stages.Lead, p.Price, p.Id);
        // The win is saved through the editor path, with probability 100, rather than through
        // SetStage.
        o.Stage = Stages.Gagne; o.Probability = 100;
        Repo.SaveOpportunity(o);

        var f = AutoInvoice.OnOpportunityWon(o.Id);

        // With a product the single line label joins the product name, its kind and the
        // opportunity title.
        Assert.Equal("AdGUARD — Audit — Audit", Assert.Single(f!.Lines).Label);
        // A second call for the same opportunity returns null, and only one invoice exists.
        Assert.Null(AutoInvoice.OnOpportunityWon(o.Id));
        Assert.Single(Repo.Invoices());
    }

    [Theory]
    [InlineData(false, "les-deux", false, false)]
    [InlineData(true, "opportunite", true, false)]
    [InlineData(true, "abonnement", false, true)]
    [InlineData(true, "les-deux", true, true)]
    [InlineData(true, "", false, false)]
    public void AutoInvoice_TriggerDecidesWhichEventInvoices(bool auto, string declencheur, bool parOpp, bool parAbo)
    {
        // Each row sets the switch and trigger; with invoicing off, or with an empty trigger,
        // neither event creates a draft.
        Facturation(auto, declencheur);
        var acme = TestDb.Client("Acme");
        var o = Opp(acme, "Vente", Stages.Gagne, 100);
        // The subscription ends today, so it counts as due in the same run.
        Repo.SaveSubscription(new Subscription { ClientId = acme.Id, StartDate = DateTime.Today.AddYears(-1), EndDate = DateTime.Today, Amount = 80 });

        Assert.Equal(parOpp, AutoInvoice.OnOpportunityWon(o.Id) != null);
        Assert.Equal(parAbo, AutoInvoice.RunDueSubscriptions().Any);
    }

    [Fact]
    public void AutoInvoice_OpportunityNotWonGivesNoDraft()
    {
        Facturation(true, "opportunite");
        var o = Opp(TestDb.Client("Acme"), "Vente", Stages.Proposition, 100);
        Assert.Null(AutoInvoice.OnOpportunityWon(o.Id));
        // An unknown opportunity id also gives null rather than an error.
        Assert.Null(AutoInvoice.OnOpportunityWon(9999));
    }

    [Fact]
    public void AutoInvoice_DueSubscriptionGivesOneDraftPerEndDate()
    {
        Facturation(true, "abonnement");
        var acme = TestDb.Client("Acme");
        acme.Address = "Rue 1"; acme.PostalCode = "1000"; acme.City = "Bruxelles"; acme.Vat = "BE0123";
        Repo.SaveClient(acme);
        // Only this subscription is due: the next one ends in 10 days, and the one after is
        // Résilié, so it is skipped even though its end date is past.
        var s = new Subscription { ClientId = acme.Id, StartDate = DateTime.Today.AddYears(-1), EndDate = DateTime.Today.AddDays(-2), Amount = 1200 };
        Repo.SaveSubscription(s);
        Repo.SaveSubscription(new Subscription { ClientId = acme.Id, StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(10), Amount = 5 });
        Repo.SaveSubscription(new Subscription { ClientId = acme.Id, StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(-1), Amount = 7, Status = "Résilié" });

        var r = AutoInvoice.RunDueSubscriptions();

        Assert.Equal(1, r.Created);
        Assert.Equal("Acme — Abonnement", Assert.Single(r.Labels));
        var f = Assert.Single(Repo.Invoices());
        Assert.Equal((s.Id, 1200m, "BE0123"), (f.SubscriptionId!.Value, f.SubTotal, f.ClientVat));
        // The client address joins street, postal code with city, and the country, which
        // TestDb.Client sets to France, with newline separators.
        Assert.Equal("Rue 1\n1000 Bruxelles\nFrance", f.ClientAddress);
        Assert.EndsWith("renouvellement au " + s.EndDate.ToString("dd/MM/yyyy"), f.Lines[0].Label);

        // A second run finds nothing new for the same end date.
        Assert.False(AutoInvoice.RunDueSubscriptions().Any);

        // Renouvelé : la nouvelle échéance échue donne un nouveau brouillon.
        s.EndDate = DateTime.Today; Repo.SaveSubscription(s);
        // Moving the end date makes a new due date, so one more draft is created, giving two
        // invoices.
        Assert.Equal(1, AutoInvoice.RunDueSubscriptions().Created);
        Assert.Equal(2, Repo.Invoices().Count);
    }
}
