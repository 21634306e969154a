/*
 * Describes the activity sectors offered for company search. Each Sector pairs a display label
 * with NAF codes, search keywords and OpenStreetMap key=value tags, and Sectors holds the fixed
 * list and its labels in the same order. Sectors.ByLabel turns typed text back into a Sector. It
 * trims the input and compares it ordinally, ignoring case, and returns null for null, blank or
 * unknown text. Free text typed by the user therefore yields no sector rather than an error. Nace
 * is rebuilt on every read from Naf.
 */
namespace SalesGUARD.Models;

public sealed class Sector
{
    /// <summary>
    /// ToString also returns this text, so a list bound to Sector objects displays it, and ByLabel
    /// matches typed input against it.
    /// </summary>
    public string Label { get; }
    /// <summary>
    /// Codes use the French NN.NN plus letter form. Nace trims every trailing A–F or Z, so 49.41A
    /// and 49.41B both become 49.41, and Distinct keeps a single copy.
    /// </summary>
    public string[] Naf { get; }
    /// <summary>
    /// Entries are lowercase and unaccented, and several are cut-off stems such as pharmac,
    /// manufactur or universit rather than whole words.
    /// </summary>
    public string[] Keywords { get; }
    /// <summary>
    /// OpenStreetMap tags written as key=value. The array may be empty, as for the pharmacy and
    /// telecom sectors. A tag can appear in two sectors: man_made=works belongs to both industry
    /// and food.
    /// </summary>
    public string[] Osm { get; }

    /// <summary>
    /// Keeps the given arrays as they are, with no copy and no null check.
    /// </summary>
    public Sector(string label, string[] naf, string[] keywords, string[] osm)
    {
        Label = label;
        Naf = naf;
        Keywords = keywords;
        Osm = osm;
    }

    /// <summary>
    /// Makes list controls and string conversion show the label instead of the type name.
    /// </summary>
    public override string ToString() => Label;

    // Le code NACE seul, sans le niveau fin français (69.10Z -> 69.10).
    public string[] Nace => Naf.Select(c => c.TrimEnd('A', 'B', 'C', 'D', 'E', 'F', 'Z')).Distinct().ToArray();
}

/// <summary>
/// Secteurs d'activité proposés à la recherche. Les codes NAF/APE sont des codes français :
/// ils servent directement pour l'Insee et pour Pappers, et les autres sources les rapprochent.
/// Les mots-clés couvrent les sources qui ne classent pas leurs entreprises — Wikidata, OpenStreetMap.
/// </summary>
public static class Sectors
{
    /// <summary>
    /// The order here fixes the order of Labels. Labels must stay distinct for ByLabel, because it
    /// returns the first case-insensitive match.
    /// </summary>
    public static readonly Sector[] All =
    {
        new("Banque & finance",
            new[] { "64.19Z", "64.20Z", "64.99Z", "66.19B" },
            new[] { "banque", "bank", "finance", "financial", "credit" },
            new[] { "amenity=bank" }),

        new("Assurance",
            new[] { "65.11Z", "65.12Z", "66.22Z" },
            new[] { "assurance", "insurance" },
            new[] { "office=insurance" }),

        new("Santé & hôpitaux",
            new[] { "86.10Z", "86.21Z", "87.10A" },
            new[] { "sante", "health", "hopital", "hospital", "medical", "soins" },
            new[] { "amenity=hospital", "amenity=clinic" }),

        new("Pharmacie & biotechnologies",
            new[] { "21.20Z", "72.11Z" },
            new[] { "pharmac", "biotech", "medicament", "pharmaceutical" },
            Array.Empty<string>()),

        new("Services informatiques & ESN",
            new[] { "62.01Z", "62.02A", "62.03Z", "62.09Z" },
            new[] { "informatique", "logiciel", "software", "information technology",
                    "conseil en systemes", "computer", "numerique" },
            new[] { "office=it", "office=telecommunication" }),

        new("Télécommunications",
            new[] { "61.10Z", "61.20Z", "61.90Z" },
            new[] { "telecommunication", "telecom", "operateur", "mobile network" },
            Array.Empty<string>()),

        new("Médias & communication",
            new[] { "58.11Z", "59.11C", "73.11Z" },
            new[] { "media", "edition", "publishing", "publicite", "advertising", "television",
                    "radio", "presse" },
            new[] { "office=advertising_agency", "office=newspaper" }),

        new("Conseil & audit",
            new[] { "70.22Z", "69.20Z" },
            new[] { "conseil", "consulting", "audit", "comptab", "accounting" },
            new[] { "office=consulting", "office=accountant", "office=tax_advisor" }),

        new("Juridique",
            new[] { "69.10Z" },
            new[] { "juridique", "avocat", "law", "legal", "notaire" },
            new[] { "office=lawyer", "office=notary" }),

        new("Industrie & manufacture",
            new[] { "25.62B", "28.99B", "22.29A", "25.11Z" },
            new[] { "industrie", "manufactur", "metallurg", "machine", "usine", "equipement" },
            new[] { "landuse=industrial", "man_made=works" }),

        new("Agroalimentaire",
            new[] { "10.13B", "10.71C", "10.51C" },
            new[] { "agroaliment", "food", "alimentaire", "boisson", "beverage", "brasserie" },
            new[] { "man_made=works" }),

        new("Automobile",
            new[] { "29.10Z", "45.11Z" },
            new[] { "automobile", "automotive", "vehicule", "car manufact" },
            new[] { "shop=car", "shop=car_repair" }),

        new("Aéronautique & défense",
            new[] { "30.30Z" },
            new[] { "aeronaut", "aerospace", "defense", "defence", "armement", "spatial" },
            Array.Empty<string>()),

        new("Énergie & utilities",
            new[] { "35.11Z", "35.13Z", "36.00Z" },
            new[] { "energie", "energy", "electric", "gaz", "gas", "utility", "eau", "water" },
            new[] { "power=plant" }),

        new("Transport & logistique",
            new[] { "49.41A", "49.41B", "52.10B", "52.29A" },
            new[] { "transport", "logistic", "logistique", "fret", "freight", "shipping",
                    "messagerie", "airline", "aerien" },
            new[] { "office=logistics", "landuse=logistics" }),

        new("Ingénierie & BTP",
            new[] { "71.12B", "41.20A", "42.99Z" },
            new[] { "ingenierie", "engineering", "construction", "batiment", "travaux publics" },
            new[] { "office=architect", "office=engineer", "craft=builder" }),

        new("Immobilier",
            new[] { "68.20B", "68.31Z", "68.32A" },
            new[] { "immobilier", "real estate", "property" },
            new[] { "office=estate_agent" }),

        new("Commerce & distribution",
            new[] { "47.11F", "47.19B", "46.90Z" },
            new[] { "commerce", "retail", "distribution", "grande surface", "supermarket",
                    "wholesale", "vente" },
            new[] { "shop=supermarket", "shop=department_store", "shop=wholesale" }),

        new("Hôtellerie & restauration",
            new[] { "55.10Z", "56.10A" },
            new[] { "hotel", "restaurant", "hospitality", "tourisme", "tourism", "catering" },
            new[] { "tourism=hotel", "amenity=restaurant" }),

        new("Enseignement & formation",
            new[] { "85.42Z", "85.59A" },
            new[] { "enseignement", "education", "formation", "training", "universit", "school" },
            new[] { "amenity=university", "amenity=college", "office=educational_institution" }),

        new("Administration & collectivités",
            new[] { "84.11Z" },
            new[] { "administration", "public", "gouvernement", "government", "collectivite",
                    "commune", "municipal" },
            new[] { "office=government", "amenity=townhall" }),

        new("Associations & ONG",
            new[] { "94.99Z" },
            new[] { "association", "ong", "ngo", "nonprofit", "non-profit", "charity", "fondation",
                    "foundation" },
            new[] { "office=ngo", "office=association", "office=charity" }),

        new("Sécurité & sûreté",
            new[] { "80.10Z", "80.20Z" },
            new[] { "securite", "security", "surveillance", "gardiennage", "cybersecur" },
            new[] { "office=security" }),

        new("Recherche & développement",
            new[] { "72.19Z", "72.20Z" },
            new[] { "recherche", "research", "developpement", "laboratoire", "laboratory" },
            new[] { "office=research", "amenity=research_institute" }),

        new("Services aux entreprises",
            new[] { "78.10Z", "82.11Z", "78.20Z" },
            new[] { "service", "recrutement", "recruitment", "interim", "staffing", "nettoyage", "facility" },
            new[] { "office=employment_agency", "office=company" }),
    };

    /// <summary>
    /// This must stay declared after All. Static fields are initialised in text order, so moving it
    /// above would run Select on a still-null array and make the type fail to initialise.
    /// </summary>
    public static readonly string[] Labels = All.Select(s => s.Label).ToArray();

    /// <summary>Le secteur correspondant à un libellé, ou null si l'utilisateur a saisi
    /// quelque chose d'autre.</summary>
    public static Sector? ByLabel(string? label) =>
        string.IsNullOrWhiteSpace(label)
            ? null
            : All.FirstOrDefault(s => s.Label.Equals(label.Trim(), StringComparison.OrdinalIgnoreCase));
}
