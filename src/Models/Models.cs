/*
 * Plain data models and reference lists for a sales and invoicing application. Company holds
 * settings such as branding, legal text and two separate counters for invoice and quote numbers,
 * each formatted with the current year. Invoice templates, invoice triggers and countries are
 * static read-only arrays looked up by code, and each lookup falls back to a default, null or
 * empty on no match. Countries also matches French and common English names regardless of accents
 * and case, so imported values map onto its list. The other classes are records whose computed
 * properties format values for display, several relative to DateTime.Today.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SalesGUARD.Models
{
    /// <summary>
    /// Company-wide settings in one object. Every string property starts as empty rather than null,
    /// so the computed members below can concatenate and trim without null checks. Example for
    /// AddressLine: PostalCode 1000 with an empty City trims to 1000, and when every part is blank
    /// the result is an empty string.
    /// </summary>
    public class Company
    {
        public string Name { get; set; } = "";
        public string LegalForm { get; set; } = "";
        public string Capital { get; set; } = "";
        public string Address { get; set; } = "";
        public string PostalCode { get; set; } = "";
        public string City { get; set; } = "";
        /// <summary>
        /// Free text like the other address parts. AddressLine skips it only when it is blank, and
        /// nothing in Company checks it against Countries.
        /// </summary>
        public string Country { get; set; } = "";
        public string Vat { get; set; } = "";
        public string RegistryId { get; set; } = "";
        public string Rcs { get; set; } = "";
        public string Email { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Website { get; set; } = "";
        public string Iban { get; set; } = "";
        public string Bic { get; set; } = "";
        public string Bank { get; set; } = "";
        public string LogoPath { get; set; } = "";
        public string LegalFooter { get; set; } = "";
        // Identité visuelle propre à l'application : nom + accroche. Vides = valeur par défaut de la marque.
        public string AppName { get; set; } = "";
        public string AppSlogan { get; set; } = "";
        // Déclenche la création des factures : à la clôture d'une opportunité gagnée, à l'échéance d'un
        // abonnement, ou les deux. Valeurs : opportunite | abonnement | les-deux.
        public string InvoiceTrigger { get; set; } = "opportunite";
        /// <summary>
        /// The default code is the first entry of InvoiceTemplate.All, which is also the entry
        /// ByCode falls back to. So an unset template and an unknown one render alike.
        /// </summary>
        public string Template { get; set; } = "epure";
        public string InvoicePrefix { get; set; } = "F";
        /// <summary>
        /// This counter is read by NextInvoiceNumber. Reading that property does not advance it, so
        /// two reads with no change in between give the same number.
        /// </summary>
        public int NextNumber { get; set; } = 1;
        // Devis — série indépendante de celle des factures : les deux documents ont
        // chacun leur propre numérotation.
        public string QuotePrefix { get; set; } = "D";
        public int NextQuoteNo { get; set; } = 1;
        public string Currency { get; set; } = "EUR";
        public double VatRate { get; set; } = 21;
        public int PaymentDays { get; set; } = 30;
        public string LateFee { get; set; } = "";
        public string Discount { get; set; } = "";
        // La facturation est automatique ou manuelle.
        public bool AutoInvoicing { get; set; } = false;

        // Adresse mise en forme « rue, CP ville, pays » — vide si aucun champ n'est renseigné.
        public string AddressLine => string.Join(", ",
            new[] { Address, (PostalCode + " " + City).Trim(), Country }.Where(x => !string.IsNullOrWhiteSpace(x)));

        /// <summary>
        /// Prefix, then the current calendar year, a hyphen and the counter padded to at least four
        /// digits. With prefix F and NextNumber 7, the result ends in -0007. At 12345 the padding
        /// adds nothing and five digits appear. The year is taken from DateTime.Today on every
        /// read, never stored.
        /// </summary>
        public string NextInvoiceNumber => InvoicePrefix + DateTime.Today.Year + "-" + NextNumber.ToString("D4");
        // Numéro du prochain devis — même format, série distincte.
        public string NextQuoteNumber => QuotePrefix + DateTime.Today.Year + "-" + NextQuoteNo.ToString("D4");

        // Nom affiché dans l'interface : le nom défini par l'utilisateur, sinon la valeur de la marque.
        public string BrandName(string fallback) =>
            string.IsNullOrWhiteSpace(AppName) ? fallback : AppName.Trim();
        // Accroche affichée dans le pied de navigation — idem, défaut de la marque si non surchargée.
        public string BrandSlogan(string fallback) =>
            string.IsNullOrWhiteSpace(AppSlogan) ? fallback : AppSlogan.Trim();
    }

    // Modèles de facturation entreprise. Le code est celui stocké dans company.template ; toute valeur
    // inconnue retombe sur « Épuré ».
    public sealed class InvoiceTemplate
    {
        public string Code { get; }
        public string Name { get; }
        public string Description { get; }

        public InvoiceTemplate(string code, string name, string description)
        {
            Code = code; Name = name; Description = description;
        }

        public override string ToString() => Name;

        /// <summary>
        /// Array order matters here. ByCode falls back to index 0, so inserting a template ahead of
        /// Épuré would change the fallback for every unknown code.
        /// </summary>
        public static readonly InvoiceTemplate[] All =
        {
            new("epure",    "Épuré",     "Sans couleur, filets fins, beaucoup de blanc. Sobre et intemporel."),
            new("bandeau",  "Bandeau",   "Bandeau d'en-tête coloré, logo à gauche, numéro à droite. Le plus affirmé."),
            new("classique","Classique", "Typographie à empattements, titre centré, tableau encadré. Formel."),
            new("compact",  "Compact",   "En-tête sur deux colonnes, tableau dense, filet d'accent. Pour les factures longues.")
        };

        /// <summary>
        /// Compares Code exactly and case-sensitively. A null code is treated as empty, which
        /// matches no entry, so null and a capitalised Epure both return All[0].
        /// </summary>
        public static InvoiceTemplate ByCode(string code) =>
            Array.Find(All, t => t.Code == (code ?? "")) ?? All[0];
    }

    // Déclencheurs de la facturation (établissement manuel ou automatique). Le code est celui stocké
    // dans company.invoice_trigger ; vide ou inconnu → opportunité (règle d'origine).
    public static class InvoiceTriggers
    {
        /// <summary>
        /// This is an array of value tuples, not objects, so a failed Array.Find returns a default
        /// tuple whose Label is null rather than returning null itself.
        /// </summary>
        public static readonly (string Code, string Label)[] All =
        {
            ("opportunite", "À la clôture d'une opportunité gagnée"),
            ("abonnement",  "À l'échéance d'un abonnement"),
            ("les-deux",    "Les deux")
        };

        /// <summary>
        /// Finds the label by exact code. On a miss, the default tuple's null Label makes the ??
        /// pick the first label. Example: les-deux gives Les deux, while LES-DEUX or null gives the
        /// opportunity label.
        /// </summary>
        public static string LabelOf(string code) =>
            Array.Find(All, t => t.Code == (code ?? "")).Label ?? All[0].Label;
    }

    /// <summary>
    /// Immutable reference entry. All four values are set once in the constructor and exposed
    /// through getters only.
    /// </summary>
    public sealed class Country
    {
        // ISO 3166-1 alpha-2 — celui que réclame Factur-X / Peppol (champ CountryID).
        public string Iso2 { get; }
        public string Name { get; }
        // Préfixe international du pays, en chiffres (« 33 » pour la France) ; 0 si non rattaché à un
        // plan de numérotation téléphonique (Antarctique, Géorgie du Sud…).
        public int Dial { get; }
        // Vrai pour les 27 États membres de l'Union européenne.
        public bool IsEu { get; }

        public Country(string iso2, string name, int dial, bool isEu)
        {
            Iso2 = iso2; Name = name; Dial = dial; IsEu = isEu;
        }

        public override string ToString() => Name;
    }

    // Référentiel des pays — en français, ordre alphabétique. Les codes ISO et l'appartenance à l'UE
    // (base de la TVA intracommunautaire) accompagnent chaque nom.
    public static class Countries
    {
        /// <summary>
        /// Names below projects this array, and static fields are initialised in textual order, so
        /// this initializer must stay above Names or the projection would get null. The
        /// alphabetical order by French name also matters: ByName's prefix step returns the first
        /// match. Dial codes repeat (1, 44, 61, 590 and others), so Dial cannot identify a country
        /// on its own.
        /// </summary>
        public static readonly Country[] All =
        {
            new("AF", "Afghanistan", 93, false),
            new("ZA", "Afrique du Sud", 27, false),
            new("AL", "Albanie", 355, false),
            new("DZ", "Algérie", 213, false),
            new("DE", "Allemagne", 49, true),
            new("AD", "Andorre", 376, false),
            new("AO", "Angola", 244, false),
            new("AI", "Anguilla", 1, false),
            new("AQ", "Antarctique", 0, false),
            new("AG", "Antigua-et-Barbuda", 1, false),
            new("SA", "Arabie saoudite", 966, false),
            new("AR", "Argentine", 54, false),
            new("AM", "Arménie", 374, false),
            new("AW", "Aruba", 297, false),
            new("AU", "Australie", 61, false),
            new("AT", "Autriche", 43, true),
            new("AZ", "Azerbaïdjan", 994, false),
            new("BS", "Bahamas", 1, false),
            new("BH", "Bahreïn", 973, false),
            new("BD", "Bangladesh", 880, false),
            new("BB", "Barbade", 1, false),
            new("BY", "Bélarus", 375, false),
            new("BE", "Belgique", 32, true),
            new("BZ", "Belize", 501, false),
            new("BJ", "Bénin", 229, false),
            new("BM", "Bermudes", 1, false),
            new("BT", "Bhoutan", 975, false),
            new("BO", "Bolivie", 591, false),
            new("BQ", "Bonaire, Saint-Eustache et Saba", 599, false),
            new("BA", "Bosnie-Herzégovine", 387, false),
            new("BW", "Botswana", 267, false),
            new("BR", "Brésil", 55, false),
            new("BN", "Brunéi", 673, false),
            new("BG", "Bulgarie", 359, true),
            new("BF", "Burkina Faso", 226, false),
            new("BI", "Burundi", 257, false),
            new("KH", "Cambodge", 855, false),
            new("CM", "Cameroun", 237, false),
            new("CA", "Canada", 1, false),
            new("CV", "Cap-Vert", 238, false),
            new("CL", "Chili", 56, false),
            new("CN", "Chine", 86, false),
            new("CY", "Chypre", 357, true),
            new("CO", "Colombie", 57, false),
            new("KM", "Comores", 269, false),
            new("KP", "Corée du Nord", 850, false),
            new("KR", "Corée du Sud", 82, false),
            new("CR", "Costa Rica", 506, false),
            new("CI", "Côte d'Ivoire", 225, false),
            new("HR", "Croatie", 385, true),
            new("CU", "Cuba", 53, false),
            new("CW", "Curaçao", 599, false),
            new("DK", "Danemark", 45, true),
            new("DJ", "Djibouti", 253, false),
            new("DM", "Dominique", 1, false),
            new("EG", "Égypte", 20, false),
            new("AE", "Émirats arabes unis", 971, false),
            new("EC", "Équateur", 593, false),
            new("ER", "Érythrée", 291, false),
            new("ES", "Espagne", 34, true),
            new("EE", "Estonie", 372, true),
            new("SZ", "Eswatini", 268, false),
            new("US", "États-Unis", 1, false),
            new("ET", "Éthiopie", 251, false),
            new("FJ", "Fidji", 679, false),
            new("FI", "Finlande", 358, true),
            new("FR", "France", 33, true),
            new("GA", "Gabon", 241, false),
            new("GM", "Gambie", 220, false),
            new("GE", "Géorgie", 995, false),
            new("GS", "Géorgie du Sud et les îles Sandwich du Sud", 0, false),
            new("GH", "Ghana", 233, false),
            new("GI", "Gibraltar", 350, false),
            new("GR", "Grèce", 30, true),
            new("GD", "Grenade", 1, false),
            new("GL", "Groenland", 299, false),
            new("GP", "Guadeloupe", 590, false),
            new("GU", "Guam", 1, false),
            new("GT", "Guatemala", 502, false),
            new("GG", "Guernesey", 44, false),
            new("GN", "Guinée", 224, false),
            new("GQ", "Guinée équatoriale", 240, false),
            new("GW", "Guinée-Bissau", 245, false),
            new("GY", "Guyana", 592, false),
            new("GF", "Guyane française", 594, false),
            new("HT", "Haïti", 509, false),
            new("HN", "Honduras", 504, false),
            new("HK", "Hong Kong", 852, false),
            new("HU", "Hongrie", 36, true),
            new("BV", "Île Bouvet", 0, false),
            new("CX", "Île Christmas", 61, false),
            new("IM", "Île de Man", 44, false),
            new("NF", "Île Norfolk", 672, false),
            new("AX", "Îles Åland", 358, false),
            new("KY", "Îles Caïmans", 1, false),
            new("CC", "Îles Cocos (Keeling)", 61, false),
            new("CK", "Îles Cook", 682, false),
            new("FO", "Îles Féroé", 298, false),
            new("HM", "Îles Heard-et-MacDonald", 0, false),
            new("FK", "Îles Malouines", 500, false),
            new("MP", "Îles Mariannes du Nord", 1, false),
            new("MH", "Îles Marshall", 692, false),
            new("UM", "Îles mineures éloignées des États-Unis", 0, false),
            new("PN", "Îles Pitcairn", 0, false),
            new("SB", "Îles Salomon", 677, false),
            new("TC", "Îles Turques-et-Caïques", 1, false),
            new("VI", "Îles Vierges américaines", 1, false),
            new("VG", "Îles Vierges britanniques", 1, false),
            new("IN", "Inde", 91, false),
            new("ID", "Indonésie", 62, false),
            new("IQ", "Irak", 964, false),
            new("IR", "Iran", 98, false),
            new("IE", "Irlande", 353, true),
            new("IS", "Islande", 354, false),
            new("IL", "Israël", 972, false),
            new("IT", "Italie", 39, true),
            new("JM", "Jamaïque", 1, false),
            new("JP", "Japon", 81, false),
            new("JE", "Jersey", 44, false),
            new("JO", "Jordanie", 962, false),
            new("KZ", "Kazakhstan", 7, false),
            new("KE", "Kenya", 254, false),
            new("KG", "Kirghizistan", 996, false),
            new("KI", "Kiribati", 686, false),
            new("KW", "Koweït", 965, false),
            new("RE", "La Réunion", 262, false),
            new("LA", "Laos", 856, false),
            new("LS", "Lesotho", 266, false),
            new("LV", "Lettonie", 371, true),
            new("LB", "Liban", 961, false),
            new("LR", "Libéria", 231, false),
            new("LY", "Libye", 218, false),
            new("LI", "Liechtenstein", 423, false),
            new("LT", "Lituanie", 370, true),
            new("LU", "Luxembourg", 352, true),
            new("MO", "Macao", 853, false),
            new("MK", "Macédoine du Nord", 389, false),
            new("MG", "Madagascar", 261, false),
            new("MY", "Malaisie", 60, false),
            new("MW", "Malawi", 265, false),
            new("MV", "Maldives", 960, false),
            new("ML", "Mali", 223, false),
            new("MT", "Malte", 356, true),
            new("MA", "Maroc", 212, false),
            new("MQ", "Martinique", 596, false),
            new("MU", "Maurice", 230, false),
            new("MR", "Mauritanie", 222, false),
            new("YT", "Mayotte", 262, false),
            new("MX", "Mexique", 52, false),
            new("FM", "Micronésie", 691, false),
            new("MD", "Moldavie", 373, false),
            new("MC", "Monaco", 377, false),
            new("MN", "Mongolie", 976, false),
            new("ME", "Monténégro", 382, false),
            new("MS", "Montserrat", 1, false),
            new("MZ", "Mozambique", 258, false),
            new("MM", "Myanmar (Birmanie)", 95, false),
            new("NA", "Namibie", 264, false),
            new("NR", "Nauru", 674, false),
            new("NP", "Népal", 977, false),
            new("NI", "Nicaragua", 505, false),
            new("NE", "Niger", 227, false),
            new("NG", "Nigeria", 234, false),
            new("NU", "Nioue", 683, false),
            new("NO", "Norvège", 47, false),
            new("NC", "Nouvelle-Calédonie", 687, false),
            new("NZ", "Nouvelle-Zélande", 64, false),
            new("OM", "Oman", 968, false),
            new("UG", "Ouganda", 256, false),
            new("UZ", "Ouzbékistan", 998, false),
            new("PK", "Pakistan", 92, false),
            new("PW", "Palaos", 680, false),
            new("PS", "Palestine", 970, false),
            new("PA", "Panama", 507, false),
            new("PG", "Papouasie-Nouvelle-Guinée", 675, false),
            new("PY", "Paraguay", 595, false),
            new("NL", "Pays-Bas", 31, true),
            new("PE", "Pérou", 51, false),
            new("PH", "Philippines", 63, false),
            new("PL", "Pologne", 48, true),
            new("PF", "Polynésie française", 689, false),
            new("PR", "Porto Rico", 1, false),
            new("PT", "Portugal", 351, true),
            new("QA", "Qatar", 974, false),
            new("CF", "République centrafricaine", 236, false),
            new("CD", "République démocratique du Congo", 243, false),
            new("DO", "République dominicaine", 1, false),
            new("CG", "République du Congo", 242, false),
            new("RO", "Roumanie", 40, true),
            new("GB", "Royaume-Uni", 44, false),
            new("RU", "Russie", 7, false),
            new("RW", "Rwanda", 250, false),
            new("EH", "Sahara occidental", 212, false),
            new("BL", "Saint-Barthélemy", 590, false),
            new("KN", "Saint-Christophe-et-Niévès", 1, false),
            new("SM", "Saint-Marin", 378, false),
            new("MF", "Saint-Martin (partie française)", 590, false),
            new("SX", "Saint-Martin (partie néerlandaise)", 1, false),
            new("PM", "Saint-Pierre-et-Miquelon", 508, false),
            new("VC", "Saint-Vincent-et-les-Grenadines", 1, false),
            new("SH", "Sainte-Hélène, Ascension et Tristan da Cunha", 290, false),
            new("LC", "Sainte-Lucie", 1, false),
            new("SV", "Salvador", 503, false),
            new("WS", "Samoa", 685, false),
            new("AS", "Samoa américaines", 1, false),
            new("ST", "Sao Tomé-et-Principe", 239, false),
            new("SN", "Sénégal", 221, false),
            new("RS", "Serbie", 381, false),
            new("SC", "Seychelles", 248, false),
            new("SL", "Sierra Leone", 232, false),
            new("SG", "Singapour", 65, false),
            new("SK", "Slovaquie", 421, true),
            new("SI", "Slovénie", 386, true),
            new("SO", "Somalie", 252, false),
            new("SD", "Soudan", 249, false),
            new("SS", "Soudan du Sud", 211, false),
            new("LK", "Sri Lanka", 94, false),
            new("SE", "Suède", 46, true),
            new("CH", "Suisse", 41, false),
            new("SR", "Suriname", 597, false),
            new("SJ", "Svalbard et Jan Mayen", 47, false),
            new("SY", "Syrie", 963, false),
            new("TJ", "Tadjikistan", 992, false),
            new("TW", "Taïwan", 886, false),
            new("TZ", "Tanzanie", 255, false),
            new("TD", "Tchad", 235, false),
            new("CZ", "Tchéquie", 420, true),
            new("TF", "Terres australes françaises", 0, false),
            new("IO", "Territoire britannique de l'océan Indien", 246, false),
            new("TH", "Thaïlande", 66, false),
            new("TL", "Timor oriental", 670, false),
            new("TG", "Togo", 228, false),
            new("TK", "Tokelau", 690, false),
            new("TO", "Tonga", 676, false),
            new("TT", "Trinité-et-Tobago", 1, false),
            new("TN", "Tunisie", 216, false),
            new("TM", "Turkménistan", 993, false),
            new("TR", "Turquie", 90, false),
            new("TV", "Tuvalu", 688, false),
            new("UA", "Ukraine", 380, false),
            new("UY", "Uruguay", 598, false),
            new("VU", "Vanuatu", 678, false),
            new("VA", "Vatican", 39, false),
            new("VE", "Venezuela", 58, false),
            new("VN", "Viêt Nam", 84, false),
            new("WF", "Wallis et Futuna", 681, false),
            new("YE", "Yémen", 967, false),
            new("ZM", "Zambie", 260, false),
            new("ZW", "Zimbabwe", 263, false)
        };

        // Noms seuls, pour les listes déroulantes des fiches client et le contrôle DB.
        public static readonly string[] Names = All.Select(c => c.Name).ToArray();

        // Pays d'après son code ISO (casse indifférente) — null si inconnu.
        public static Country ByIso2(string iso2)
        {
            // Null or blank input returns null before Trim runs, so callers get null instead of an
            // exception.
            if (string.IsNullOrWhiteSpace(iso2)) return null;
            // Upper-casing with the invariant culture lets fr, Fr and FR, with or without
            // surrounding spaces, match the upper-case codes stored in All.
            string k = iso2.Trim().ToUpperInvariant();
            // Linear scan. A well-formed but absent code such as XX yields null.
            return All.FirstOrDefault(c => c.Iso2 == k);
        }

        // Français d'abord (exact puis démarrage du nom) ; à défaut, noms anglais courants. Null si non
        // reconnu.
        public static Country ByName(string name)
        {
            // Null or blank input returns null. Normalize, Iso2Of and IsEuName then turn that null
            // into an empty string or false.
            if (string.IsNullOrWhiteSpace(name)) return null;
            // The input is folded once, so each comparison ignores accents and case. For example,
            // CÔTE D'IVOIRE and cote d'ivoire both fold to the same key as the stored Côte
            // d'Ivoire.
            string k = Fold(name);
            // An exact folded match is tried first, so a full name resolves without depending on
            // list order or on the prefix rule.
            var exact = All.FirstOrDefault(c => Fold(c.Name) == k);
            if (exact != null) return exact;
            // English keys are already folded lower-case, so United Kingdom becomes united kingdom
            // and resolves through ByIso2 to Royaume-Uni. Anything left reaches the prefix step:
            // belg gives Belgique, while be is too short and returns null.
            if (English.TryGetValue(k, out string iso)) return ByIso2(iso);
            // Démarrage du nom seulement, jamais sur deux lettres : « AT » est un code ISO, pas le
            // préfixe de « Autriche ».
            return All.FirstOrDefault(c => Fold(c.Name).StartsWith(k) && k.Length >= 4);
        }

        // Normalise une valeur importée (« fr », « France », libre) vers le nom stocké. Une valeur
        // déjà normale est rendue telle quelle — migration idempotente. Valeur non reconnue : vide.
        public static string Normalize(string any)
        {
            // Blank input returns an empty string, never null, so the result can be assigned
            // straight to a string property.
            if (string.IsNullOrWhiteSpace(any)) return "";
            string t = any.Trim();
            // Two-character input is tried as an ISO code first, so de gives Allemagne. If no code
            // matches, it still reaches ByName, where the length rule stops a prefix match.
            if (t.Length == 2) { var byIso = ByIso2(t); if (byIso != null) return byIso.Name; }
            // A name already on the list hits ByName's exact step and comes back unchanged. Any
            // unmatched value, French or English, becomes an empty string.
            return ByName(t)?.Name ?? "";
        }

        // Code ISO d'un nom stocké — « Pays inconnu » en clair renvoie non renseigné.
        public static string Iso2Of(string name) => ByName(name)?.Iso2 ?? "";

        // UE au sens commercial — base de la décision de TVA (standard / autoliquidation).
        public static bool IsEuName(string name) => ByName(name)?.IsEu == true;

        // Minuscules sans accents — pour comparer un import à la liste officielle.
        private static string Fold(string s)
        {
            // FormD decomposition splits an accented letter into its base letter plus a combining
            // mark, for example é into e and an acute accent, so the loop can drop the marks.
            string n = s.Trim().Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(n.Length);
            foreach (char c in n)
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(c);
            // Recomposes what is left, then lower-cases with the invariant culture. So Émirats
            // arabes unis becomes emirats arabes unis whatever the machine locale is.
            return sb.ToString().Normalize(NormalizationForm.FormC).ToLowerInvariant();
        }

        // Noms anglais courants des exports étrangers (les noms français passent déjà par
        // ByName directement).
        private static readonly Dictionary<string, string> English = new()
        {
            ["france"] = "FR", ["belgium"] = "BE", ["luxembourg"] = "LU", ["switzerland"] = "CH",
            ["germany"] = "DE", ["netherlands"] = "NL", ["spain"] = "ES", ["italy"] = "IT",
            ["portugal"] = "PT", ["united kingdom"] = "GB", ["great britain"] = "GB", ["ireland"] = "IE",
            ["united states"] = "US", ["united states of america"] = "US", ["canada"] = "CA",
            ["austria"] = "AT", ["denmark"] = "DK", ["sweden"] = "SE", ["norway"] = "NO",
            ["finland"] = "FI", ["poland"] = "PL", ["czech republic"] = "CZ", ["czechia"] = "CZ",
            ["greece"] = "GR", ["romania"] = "RO", ["hungary"] = "HU", ["bulgaria"] = "BG",
            ["croatia"] = "HR", ["slovakia"] = "SK", ["slovenia"] = "SI", ["estonia"] = "EE",
            ["latvia"] = "LV", ["lithuania"] = "LT", ["cyprus"] = "CY", ["malta"] = "MT",
            ["iceland"] = "IS", ["morocco"] = "MA", ["tunisia"] = "TN", ["japan"] = "JP",
            ["china"] = "CN", ["india"] = "IN", ["brazil"] = "BR", ["australia"] = "AU",
            ["new zealand"] = "NZ", ["south africa"] = "ZA", ["israel"] = "IL", ["singapore"] = "SG",
            ["united arab emirates"] = "AE", ["mexico"] = "MX", ["argentina"] = "AR",
            ["turkey"] = "TR", ["ukraine"] = "UA"
        };
    }

    /// <summary>
    /// Pipeline stage names used directly as values. The constants hold the display strings, so
    /// Negociation holds Négociation with its accent and Gagne holds Gagné.
    /// </summary>
    public static class Stages
    {
        public const string Lead = "Lead", Prospect = "Prospect", Qualification = "Qualification",
            Proposition = "Proposition", Negociation = "Négociation", Gagne = "Gagné", Perdu = "Perdu";
        /// <summary>
        /// The full stage sequence in pipeline order, ending with the two closed outcomes.
        /// </summary>
        public static readonly string[] All = { Lead, Prospect, Qualification, Proposition, Negociation, Gagne, Perdu };
        /// <summary>
        /// The same sequence without Gagné and Perdu. It has five entries.
        /// </summary>
        public static readonly string[] Open = { Lead, Prospect, Qualification, Proposition, Negociation };
    }

    public static class ClientStatuses
    {
        /// <summary>
        /// Client.Status defaults to Prospect, the first value here. That default is written as a
        /// literal, so renaming an entry here would not update it.
        /// </summary>
        public static readonly string[] All = { "Prospect", "Actif", "Inactif" };
    }

    public static class Priorities
    {
        /// <summary>
        /// Client and TaskItem both default Priority to Normale, the middle entry, written as a
        /// literal string.
        /// </summary>
        public static readonly string[] All = { "Basse", "Normale", "Haute" };
    }

    /// <summary>
    /// Defaults has zero entries, so any list seeded from it adds nothing.
    /// </summary>
    public static class ProductKinds
    {
        // Plus de types par défaut : la liste vient de la base, éditable dans Paramètres.
        public static readonly string[] Defaults = { };
    }

    /// <summary>
    /// Client record holding identity, contact channels, classification and registry-sourced
    /// address fields. Id and the two timestamps have no initializer, so they stay 0 and
    /// DateTime.MinValue until set.
    /// </summary>
    public class Client
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string Sector { get; set; } = "";
        public string Size { get; set; } = "";
        /// <summary>
        /// A plain string. Countries.Normalize can turn an ISO code, a French name or a common
        /// English name into a list name, or into an empty string when unrecognised.
        /// </summary>
        public string Country { get; set; } = "";
        public string Vat { get; set; } = "";
        public string Email { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Website { get; set; } = "";
        public string Status { get; set; } = "Prospect";
        public string Source { get; set; } = "";
        public string Priority { get; set; } = "Normale";
        public string Tags { get; set; } = "";
        public string Info { get; set; } = "";
        // Champs enrichis — remplis à la création depuis le registre des entreprises (SIRET / SIREN).
        public string Address { get; set; } = "";
        public string PostalCode { get; set; } = "";
        public string City { get; set; } = "";
        public string RegistryId { get; set; } = "";
        public string Founded { get; set; } = "";
        public string LinkedIn { get; set; } = "";
        // Date (UTC) de la dernière enquête de reconnaissance confiée à Léon — null si jamais reconnue.
        public DateTime? LastReconAt { get; set; }
        // Affichage de la dernière reconnaissance — « jamais » si aucune enquête n'a été confiée à Léon.
        public string LastReconDisplay => LastReconAt.HasValue ? LastReconAt.Value.ToString("dd/MM/yyyy HH:mm") : "jamais";
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// A person linked to a client only through the ClientId integer. No client object is held.
    /// </summary>
    public class Contact
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; } = "";
        public string Role { get; set; } = "";
        public string Email { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Mobile { get; set; } = "";
        public string LinkedIn { get; set; } = "";
    }

    /// <summary>
    /// Catalog item. Kind is free text and is not checked against any list in this class.
    /// </summary>
    public class Product
    {
        public int Id { get; set; }
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public string Kind { get; set; } = "";
        public string Info { get; set; } = "";
        public decimal Price { get; set; }
        /// <summary>
        /// Joins Name and Kind with a spaced em dash even when Kind is empty, which leaves a
        /// trailing dash.
        /// </summary>
        public string Display => Name + " — " + Kind;
    }

    /// <summary>
    /// Pipeline opportunity. ProductId is nullable, so an opportunity can exist without a product.
    /// ClientName and ProductName are display strings that sit alongside the keys.
    /// </summary>
    public class Opportunity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int? ProductId { get; set; }
        public string Title { get; set; } = "";
        /// <summary>
        /// Starts at the first pipeline stage.
        /// </summary>
        public string Stage { get; set; } = Stages.Lead;
        public string Notes { get; set; } = "";
        public string Info { get; set; } = "";
        /// <summary>
        /// Defaults to 50. The type is a plain int, so nothing here enforces a 0–100 range.
        /// </summary>
        public int Probability { get; set; } = 50;
        public decimal Amount { get; set; }
        public DateTime? CloseDate { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string ClientName { get; set; } = "";  // jointure à l'affichage
        public string ProductName { get; set; } = "";
        /// <summary>
        /// N0 rounds to whole units and uses the current culture's group separator. For example,
        /// 1234.6 shows as 1,235 € or 1 235 € depending on the locale.
        /// </summary>
        public string AmountDisplay => Amount.ToString("N0") + " €";
        /// <summary>
        /// Secondary caption such as X · 50%. It begins with the separator if ClientName was never
        /// filled.
        /// </summary>
        public string SubDisplay => $"{ClientName} · {Probability}%";
    }

    /// <summary>
    /// Subscription period. StartDate and EndDate are non-nullable, so both are DateTime.MinValue
    /// if never assigned.
    /// </summary>
    public class Subscription
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int? ProductId { get; set; }
        public string Status { get; set; } = "Actif";
        public string Info { get; set; } = "";
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal Amount { get; set; }
        public bool AutoRenew { get; set; }
        public string ClientName { get; set; } = "";
        public string ProductName { get; set; } = "";
        /// <summary>
        /// Subtracts calendar dates only, ignoring the time of day. An EndDate of tomorrow at 09:00
        /// gives 1, today gives 0 and yesterday gives -1. The value shifts each day because it
        /// reads DateTime.Today.
        /// </summary>
        public int DaysLeft => (int)(EndDate.Date - DateTime.Today).TotalDays;
        /// <summary>
        /// Only an Actif subscription gets a countdown. Zero or more shows J-n, with J-0 on the
        /// last day, and a negative value shows Expiré. Any other status shows a dash whatever the
        /// dates.
        /// </summary>
        public string DaysLeftDisplay => Status != "Actif" ? "—" : (DaysLeft >= 0 ? $"J-{DaysLeft}" : "Expiré");
    }

    /// <summary>
    /// Task that can link to a client, an opportunity, both or neither, since both keys are
    /// nullable.
    /// </summary>
    public class TaskItem
    {
        public int Id { get; set; }
        public int? ClientId { get; set; }
        public int? OpportunityId { get; set; }
        public string Title { get; set; } = "";
        public string Priority { get; set; } = "Normale";
        public string Info { get; set; } = "";
        public DateTime? DueDate { get; set; }
        public bool Done { get; set; }
        public string ClientName { get; set; } = "";
        /// <summary>
        /// True only for an unfinished task whose due date is strictly before today. A task due
        /// today is not overdue, and one with no due date never is.
        /// </summary>
        public bool Overdue => !Done && DueDate.HasValue && DueDate.Value.Date < DateTime.Today;
        /// <summary>
        /// Returns an empty string when there is no due date, rather than null.
        /// </summary>
        public string DueDisplay => DueDate?.ToString("dd/MM/yyyy") ?? "";
    }

    public class Note
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Content { get; set; } = "";
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Day/month/year and 24-hour time, formatted with the current culture's date separator.
        /// </summary>
        public string CreatedDisplay => CreatedAt.ToString("dd/MM/yyyy HH:mm");
    }

    public class HistoryEntry
    {
        public int Id { get; set; }
        public string Entity { get; set; } = "";
        public string Action { get; set; } = "";
        public string Detail { get; set; } = "";
        /// <summary>
        /// Entity and EntityId together point at a record by a string and an integer, not by a
        /// typed reference.
        /// </summary>
        public int EntityId { get; set; }
        public DateTime At { get; set; }
        public string AtDisplay => At.ToString("dd/MM/yyyy HH:mm");
    }

    /// <summary>
    /// Dashboard aggregate. Every collection starts empty, so a partly filled set can be enumerated
    /// without null checks.
    /// </summary>
    public class KpiSet
    {
        public int ClientsTotal { get; set; }
        public int ClientsActive { get; set; }
        public decimal PipelineAmount { get; set; }
        public int PipelineCount { get; set; }
        public decimal WonYear { get; set; }
        public decimal WonMonth { get; set; }
        public Dictionary<string, decimal> WonByProduct { get; set; } = new();
        /// <summary>
        /// Pairs of month label and amount, kept as a list so the order they were added in is
        /// preserved.
        /// </summary>
        public List<(string Month, decimal Amount)> MonthlyWon { get; set; } = new();
        public List<Subscription> Expiring { get; set; } = new();
        public List<TaskItem> OverdueTasks { get; set; } = new();
    }

    /// <summary>
    /// Invoice line. Total is computed, not stored, so changing Quantity or UnitPrice updates it at
    /// once.
    /// </summary>
    public class InvoiceLine
    {
        public int Id { get; set; }
        public int InvoiceId { get; set; }
        public string Label { get; set; } = "";
        /// <summary>
        /// A double, so fractional quantities such as 2.5 are allowed. It defaults to 1.
        /// </summary>
        public double Quantity { get; set; } = 1;
        public decimal UnitPrice { get; set; }
        public int Position { get; set; }
        /// <summary>
        /// Converts the double quantity to decimal before multiplying, so 2.5 × 40.00 gives 100.00.
        /// A NaN or infinite Quantity makes that conversion throw OverflowException.
        /// </summary>
        public decimal Total => (decimal)Quantity * UnitPrice;
        /// <summary>
        /// Always uses the fr-FR culture, whatever the machine locale: two decimals, a comma and a
        /// space-like group separator. So 1234.5 becomes 1 234,50 €. Opportunity's AmountDisplay,
        /// by contrast, follows the current culture.
        /// </summary>
        public string TotalDisplay => Total.ToString("N2", new CultureInfo("fr-FR")) + " €";
    }
}
