namespace SalesGUARD.Models;

/// <summary>
/// Taille de l'entreprise, exprimée dans la langue de chaque source plutôt qu'en nombre
/// exact de salariés : l'Insee publie des tranches, pas des effectifs.
/// </summary>
public sealed class SizeFilter
{
    public string Label { get; }
    public string[] InseeCodes { get; }
    public int MinEmployees { get; }

    public SizeFilter(string label, string[] codes, int min)
    {
        Label = label;
        InseeCodes = codes;
        MinEmployees = min;
    }

    public override string ToString() => Label;

    // Les codes de tranche effectifs salariés de la nomenclature Insee.
    public static readonly SizeFilter[] All =
    {
        new("Toutes tailles", Array.Empty<string>(), 0),
        new("10 salariés et plus", new[] { "11", "12", "21", "22", "31", "32", "41", "42", "51", "52", "53" }, 10),
        new("50 salariés et plus", new[] { "21", "22", "31", "32", "41", "42", "51", "52", "53" }, 50),
        new("250 salariés et plus", new[] { "32", "41", "42", "51", "52", "53" }, 250),
    };
}
