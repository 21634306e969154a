/*
 * Lists the company-data sources the application knows about, each as a mutable SourceDef. A
 * SourceDef carries identity, coverage, on/off and capability flags, an API key slot, reference
 * URLs and path settings for user-defined sources. SourceCatalog.BuiltIn is a fixed array of these
 * definitions, and StatusDisplay and KeyDisplay turn the flags and key into short French labels.
 * In BuiltIn, Enabled and Implemented are set on the same nine entries and ApiKey is empty
 * everywhere. No built-in entry sets Id, IsCustom or any of the path fields, so those keep their
 * defaults.
 */
namespace SalesGUARD.Models;

/// <summary>
/// Plain settable properties with no validation. The strings default to empty rather than null,
/// which the two display properties rely on when they read ApiKey.Length.
/// </summary>
public class SourceDef
{
    /// <summary>
    /// Never assigned in BuiltIn, so every built-in entry has 0 here.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// A short kebab-case key such as fr-sirene, distinct across BuiltIn entries.
    /// </summary>
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>
    /// Free text that may name several areas at once, for example a comma-separated list of three
    /// countries, so it is not a single country code.
    /// </summary>
    public string Zone { get; set; } = "";
    /// <summary>
    /// Holds registre, graphe, cartographie, vérification or commercial in BuiltIn. It is a plain
    /// string and is not checked against that set.
    /// </summary>
    public string Kind { get; set; } = "";
    /// <summary>
    /// In BuiltIn this is true only where Implemented is also true.
    /// </summary>
    public bool Enabled { get; set; }
    public bool RequiresKey { get; set; }
    /// <summary>
    /// StatusDisplay tests this first. An entry that is not implemented reads "à brancher" whatever
    /// its key or activity flag.
    /// </summary>
    public bool Implemented { get; set; }
    /// <summary>
    /// StatusDisplay maps true to "recherche par activité" and false to "vérification seule", once
    /// the first two checks have passed.
    /// </summary>
    public bool SupportsActivity { get; set; }
    public bool IsCustom { get; set; }
    /// <summary>
    /// An empty string means no key. Both display properties test only Length, so a key made only
    /// of spaces counts as present.
    /// </summary>
    public string ApiKey { get; set; } = "";
    public string BaseUrl { get; set; } = "";
    public string DocUrl { get; set; } = "";
    public string Notes { get; set; } = "";

    /// <summary>
    /// The first matching branch wins. Unimplemented gives "à brancher". Implemented, needing a
    /// key, with an empty key gives "clé manquante". Otherwise SupportsActivity picks between
    /// "recherche par activité" and "vérification seule". In BuiltIn every entry needing a key is
    /// unimplemented, so none shows "clé manquante". The ch-zefix entry, implemented without
    /// SupportsActivity, reads "vérification seule".
    /// </summary>
    public string StatusDisplay => !Implemented ? "à brancher"
                                  : RequiresKey && ApiKey.Length == 0 ? "clé manquante"
                                  : SupportsActivity ? "recherche par activité" : "vérification seule";
    /// <summary>
    /// Independent of Implemented. The fr-sirene entry needs a key and has none, so it shows "clé
    /// requise" while its status reads "à brancher". Since Length is never negative, the test is an
    /// emptiness check.
    /// </summary>
    public string KeyDisplay => !RequiresKey ? "sans clé"
                                : ApiKey.Length <= 0 ? "clé requise" : "clé enregistrée";

    // ── Définition générique d'une source personnalisée ──
    public string AuthHeader { get; set; } = "";
    /// <summary>
    /// None of these is set in BuiltIn, so on built-in entries all of them keep the empty-string
    /// default.
    /// </summary>
    public string ResultsPath { get; set; } = "";
    public string NamePath { get; set; } = "";
    public string ActivityPath { get; set; } = "";
    public string CityPath { get; set; } = "";
    public string IdPath { get; set; } = "";
    public string WebsitePath { get; set; } = "";
}

/// <summary>
/// Static, so BuiltIn is created once per process and its SourceDef instances are shared by every
/// caller.
/// </summary>
public static class SourceCatalog
{
    /// <summary>
    /// Readonly applies only to the array reference. Its elements are mutable objects, so changing
    /// Enabled or ApiKey on one entry changes it for every reader of BuiltIn. Entries written
    /// without DocUrl keep an empty string, and the declared order is the listing order.
    /// </summary>
    public static readonly SourceDef[] BuiltIn =
    {
        new() { Code = "fr-recherche-entreprises", Name = "Recherche d'entreprises (annuaire-entreprises)", Zone = "France", Kind = "registre", Enabled = true, Implemented = true, SupportsActivity = true,
                BaseUrl = "https://recherche-entreprises.api.gouv.fr/search", DocUrl = "https://recherche-entreprises.api.gouv.fr/docs/",
                Notes = "Exhaustif, sans clé, paginé. Recherche plein texte sur raisons sociales et libellés d'activité." },
        new() { Code = "fr-sirene", Name = "INSEE Sirene V3", Zone = "France", Kind = "registre", RequiresKey = true, SupportsActivity = true,
                BaseUrl = "https://api.insee.fr/entreprises/sirene/V3", DocUrl = "https://portail-api.insee.fr/",
                Notes = "Version brute du registre : plus de champs et des quotas plus larges que l'API annuaire. Clé gratuite." },
        new() { Code = "be-kbo", Name = "KBO / BCE — données ouvertes", Zone = "Belgique", Kind = "registre", RequiresKey = true, SupportsActivity = true,
                BaseUrl = "https://kbopub.economie.fgov.be/kbo-open-data/", DocUrl = "https://economie.fgov.be/fr/themes/entreprises/banque-carrefour-des",
                Notes = "Fichiers CSV mensuels, compte gratuit. TOUT le registre belge avec les codes NACE-BEL par établissement (69.101 = avocats). À importer en local : c'est la réponse définitive pour la Belgique." },
        new() { Code = "uk-companies-house", Name = "Companies House", Zone = "Royaume-Uni", Kind = "registre", RequiresKey = true, SupportsActivity = true,
                BaseUrl = "https://api.company-information.service.gov.uk", DocUrl = "https://developer.company-information.service.gov.uk/",
                Notes = "Environ 5 M de sociétés, codes SIC, dirigeants, comptes déposés. Clé gratuite, qualité irréprochable." },
        new() { Code = "no-brreg", Name = "Enhetsregisteret (Brønnøysund)", Zone = "Norvège", Kind = "registre", Enabled = true, Implemented = true, SupportsActivity = true,
                BaseUrl = "https://data.brreg.no/enhetsregisteret/api/enheter", DocUrl = "https://data.brreg.no/enhetsregisteret/api/dokumentasjon/",
                Notes = "Ouvert, sans clé, recherche par code NACE." },
        new() { Code = "fi-prh", Name = "PRH — registre du commerce", Zone = "Finlande", Kind = "registre", SupportsActivity = true,
                BaseUrl = "https://avoindata.prh.fi/opendata-ytj-api/v3", DocUrl = "https://avoindata.prh.fi/",
                Notes = "Ouvert, codes TOL." },
        new() { Code = "dk-cvr", Name = "CVR — registre central", Zone = "Danemark", Kind = "registre", RequiresKey = true, SupportsActivity = true,
                BaseUrl = "http://distribution.virk.dk", DocUrl = "https://data.virk.dk/",
                Notes = "Registre complet avec codes de branche. Identifiants gratuits sur demande." },
        new() { Code = "nl-kvk", Name = "KVK — chambre de commerce", Zone = "Pays-Bas", Kind = "registre", RequiresKey = true,
                BaseUrl = "https://api.kvk.nl/api/v2", DocUrl = "https://developers.kvk.nl/",
                Notes = "Palier gratuit. Recherche et profil de base." },
        new() { Code = "ch-uid", Name = "Registre UID", Zone = "Suisse", Kind = "registre", RequiresKey = true, SupportsActivity = true,
                BaseUrl = "https://www.uid.admin.ch/", DocUrl = "https://www.bfs.admin.ch/bfs/fr/home/registres/registre-entreprises/numero-identification-entreprises.html",
                Notes = "Recherche par code NOGA et par canton — ce que Zefix ne permet pas. Inscription gratuite." },
        new() { Code = "ch-zefix", Name = "Zefix — registre du commerce", Zone = "Suisse", Kind = "registre", Enabled = true, Implemented = true,
                BaseUrl = "https://www.zefix.ch/ZefixPublicREST/api/v1/firm/search.json", DocUrl = "https://www.zefix.admin.ch/",
                Notes = "Sans clé, mais recherche par nom uniquement. Utilisé par la découverte, pas par la prospection." },
        new() { Code = "de-offeneregister", Name = "OffeneRegister", Zone = "Allemagne", Kind = "registre", SupportsActivity = true,
                BaseUrl = "https://offeneregister.de/", DocUrl = "https://offeneregister.de/",
                Notes = "Environ 5 M de sociétés extraites du Handelsregister, téléchargement libre." },
        new() { Code = "ee-lv-lt", Name = "Registres baltes (EE, LV, LT)", Zone = "Estonie, Lettonie, Lituanie", Kind = "registre", SupportsActivity = true,
                BaseUrl = "https://avaandmed.ariregister.rik.ee/", Notes = "Registres complets en fichiers ouverts." },
        new() { Code = "sg-acra", Name = "ACRA (data.gov.sg)", Zone = "Singapour", Kind = "registre", SupportsActivity = true,
                BaseUrl = "https://data.gov.sg/", Notes = "Libre, codes SSIC." },
        new() { Code = "au-abn", Name = "ABN Lookup", Zone = "Australie", Kind = "registre", RequiresKey = true,
                BaseUrl = "https://abr.business.gov.au/json/", Notes = "Identité et statut. Clé gratuite." },
        new() { Code = "nz-nzbn", Name = "NZBN", Zone = "Nouvelle-Zélande", Kind = "registre", RequiresKey = true,
                BaseUrl = "https://api.business.govt.nz/services/v4/nzbn", Notes = "Identité et statut. Clé gratuite." },
        new() { Code = "jp-houjin", Name = "Registre des personnes morales", Zone = "Japon", Kind = "registre",
                BaseUrl = "https://api.houjin-bangou.nta.go.jp/", Notes = "Toutes les personnes morales, sans code d'activité." },
        new() { Code = "us-sam", Name = "SAM.gov — Entity API", Zone = "États-Unis", Kind = "registre", RequiresKey = true, SupportsActivity = true,
                BaseUrl = "https://api.sam.gov/entity-information/v3/entities", DocUrl = "https://open.gsa.gov/api/entity-api/",
                Notes = "Fournisseurs de l'État fédéral, avec codes NAICS et adresses. Clé gratuite." },
        new() { Code = "us-edgar", Name = "SEC EDGAR", Zone = "États-Unis", Kind = "registre",
                BaseUrl = "https://data.sec.gov/", DocUrl = "https://www.sec.gov/search-filings/edgar-application-programming-interfaces",
                Notes = "Sociétés cotées uniquement, codes SIC. Sans clé." },
        new() { Code = "ca-corporations", Name = "Corporations Canada", Zone = "Canada", Kind = "registre",
                BaseUrl = "https://opengovernmentdata.ic.gc.ca/", Notes = "Fédéral et provinces, données ouvertes." },
        new() { Code = "gleif", Name = "GLEIF — référentiel LEI", Zone = "Mondial", Kind = "registre", Enabled = true, Implemented = true,
                BaseUrl = "https://api.gleif.org/api/v1/lei-records", DocUrl = "https://www.gleif.org/en/lei-data/gleif-api",
                Notes = "2,7 M d'entités, noms légaux et adresses de très bonne qualité, liens de filiation. Aucun code d'activité." },
        new() { Code = "wikidata", Name = "Wikidata", Zone = "Mondial", Kind = "graphe", Enabled = true, Implemented = true, SupportsActivity = true,
                BaseUrl = "https://query.wikidata.org/sparql", DocUrl = "https://query.wikidata.org/",
                Notes = "Mondial mais limité aux sociétés notables. Complément, jamais source principale." },
        new() { Code = "osm-overpass", Name = "OpenStreetMap (Overpass)", Zone = "Mondial", Kind = "cartographie", Enabled = true, Implemented = true, SupportsActivity = true,
                BaseUrl = "https://overpass-api.de/api/interpreter", DocUrl = "https://wiki.openstreetmap.org/wiki/Overpass_API",
                Notes = "La meilleure source gratuite pour les cabinets, commerces et PME locales. Restreindre à une ville : un pays entier est lent." },
        new() { Code = "vies", Name = "VIES — TVA intracommunautaire", Zone = "Union européenne", Kind = "vérification", Enabled = true, Implemented = true,
                BaseUrl = "https://ec.europa.eu/taxation_customs/vies/rest-api", Notes = "Confirme raison sociale et adresse depuis un numéro de TVA. Vérification, pas recherche." },
        new() { Code = "rdap", Name = "RDAP (successeur de WHOIS)", Zone = "Mondial", Kind = "vérification", Enabled = true, Implemented = true,
                BaseUrl = "https://rdap.org/domain/", Notes = "Titulaire et dates d'un domaine. Souvent masqué depuis le RGPD." },
        new() { Code = "entra", Name = "Entra ID (getuserrealm)", Zone = "Mondial", Kind = "vérification", Enabled = true, Implemented = true,
                BaseUrl = "https://login.microsoftonline.com/", Notes = "Détecte un tenant Microsoft depuis un domaine. C'est la colonne qui qualifie un prospect." },
        new() { Code = "pappers", Name = "Pappers", Zone = "France, Belgique, Luxembourg", Kind = "commercial", RequiresKey = true, SupportsActivity = true,
                BaseUrl = "https://api.pappers.fr/v2", DocUrl = "https://www.pappers.fr/api",
                Notes = "Meilleur rapport qualité/prix pour la zone : comptes annuels, dirigeants, API propre. Quelques dizaines d'euros par mois." },
        new() { Code = "creditsafe", Name = "Creditsafe", Zone = "Mondial", Kind = "commercial", RequiresKey = true, SupportsActivity = true,
                BaseUrl = "https://connect.creditsafe.com/v1", Notes = "Solvabilité et données financières." },
        new() { Code = "altares", Name = "Altares (D&B France)", Zone = "France", Kind = "commercial", RequiresKey = true, SupportsActivity = true,
                BaseUrl = "https://api.altares.com/", Notes = "Solvabilité, groupes, liens capitalistiques." },
        new() { Code = "orbis", Name = "Orbis (Moody's / BvD)", Zone = "Mondial", Kind = "commercial", RequiresKey = true, SupportsActivity = true,
                BaseUrl = "https://orbis.bvdinfo.com/", Notes = "400 M de sociétés, la référence mondiale. Tarif entreprise." },
        new() { Code = "clearbit", Name = "Clearbit (HubSpot)", Zone = "Mondial", Kind = "commercial", RequiresKey = true,
                BaseUrl = "https://company.clearbit.com/v2/companies/find", Notes = "Enrichissement à partir d'un domaine. Intégré à HubSpot depuis son rachat." },
    };
}
