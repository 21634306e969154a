/*
 * Translates interface text between French and English through one shared instance of the class.
 * There are two tables of French/English pairs. One is keyed by interface keys. The other is keyed
 * by French values as they are stored in the data, so the stored value itself is its own French
 * label. The constructor reads the chosen language from a small text file under the user's
 * application-data folder. SetLang or Toggle rewrite that file and raise change notifications, so
 * bound text re-reads the indexer and redraws in the new language. The T helpers wrap the indexer
 * and add formatting. ApplyCulture is a separate call that sets number and date formatting.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace SalesGUARD.Services;

/// <summary>
/// Localisation de l'interface (fr/en), en code — pas de ressources .resx : les libellés
/// sont traduits ici dans un seul dictionnaire. L'interface résout chaque chaîne à
/// l'affichage via cette classe ; le choix de la langue est mémorisé.
/// </summary>
public sealed class Loc : INotifyPropertyChanged
{
    /// <summary>
    /// The only instance. The constructor is private, so nothing else can create one. It is built
    /// during type initialisation, and that reads the language file once. Static field initializers
    /// run in textual order, and Map and RefMap are declared after this property. So while this
    /// instance is being built both dictionaries are still null, and the constructor must not touch
    /// them. Today it only calls LoadLang. The static helpers Ref and T read the language through
    /// this instance, so they and the XAML bindings always agree.
    /// </summary>
    public static Loc I { get; } = new();

    /// <summary>
    /// Raised only by Raise, which SetLang calls after a real language change. XAML bindings to
    /// Lang, IsFrench, IsEnglish and the indexer subscribe to it, and through it they learn that
    /// their text must be fetched again.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Holds only "fr" or "en". It is assigned in the constructor from LoadLang, which returns
    /// nothing else, and in SetLang after normalisation. Every other member relies on that
    /// invariant: any value that is not "fr" is treated as English. The "en" initializer takes
    /// effect before the constructor body and is then replaced by the stored choice.
    /// </summary>
    private string _lang = "en";

    /// <summary>
    /// Runs once, from the initializer of I.
    /// </summary>
    private Loc()
    {
        // Replaces the initializer's "en" with the persisted choice. LoadLang falls back to "en"
        // itself, so a missing or unreadable file leaves the interface in English.
        _lang = LoadLang();
    }

    /// <summary>
    /// Current language code as stored, "fr" or "en". Re-announced by SetLang so bindings on it
    /// refresh.
    /// </summary>
    public string Lang => _lang;
    /// <summary>
    /// Because _lang is always one of the two codes, exactly one of IsFrench and IsEnglish is true
    /// at any time. Both are re-announced on every change, so two bound options such as radio
    /// buttons switch together.
    /// </summary>
    public bool IsFrench => _lang == "fr";
    /// <summary>
    /// The complement of IsFrench under the two-value invariant of _lang.
    /// </summary>
    public bool IsEnglish => _lang == "en";

    /// <summary>Indexeur xaml. Clé inconnue → la clé elle-même.</summary>
    public string this[string key]
    {
        // Resolves a key at display time. XAML bindings call this getter again when
        // PropertyChanged reports "Item[]", which is how SetLang makes every bound label switch
        // language without reloading the page.
        get
        {
            // The lookup uses the dictionary's default comparer, which is case-sensitive, so
            // "btn.save" does not match "Btn.Save". Example: in French, "Btn.Save" resolves to
            // "Enregistrer", and in English to "Save". The null check comes first because
            // Dictionary.TryGetValue throws on a null key.
            if (key is not null && Map.TryGetValue(key, out var p))
                return _lang == "fr" ? p.Fr : p.En;
            // A missing key falls through here and the key is displayed as-is, for instance
            // "Nav.Unknown". That makes untranslated keys visible on screen instead of blank. A
            // null key becomes "", so a binding never receives null.
            return key ?? "";
        }
    }

    /// <summary>Texte français d'une valeur de donnée (statut, mode de clôture, type de
    /// facturation…) traduit à l'affichage. Une valeur inconnue est rendue telle quelle.</summary>
    public static string Ref(string? frValue)
    {
        // Null stored values, such as an unset status column, display as an empty string rather
        // than throwing in the lookup below.
        if (frValue is null) return "";
        // The keys are the French values exactly as stored, compared case-sensitively. A stored
        // value that differs in case or accent therefore misses and is returned unchanged, in both
        // languages. Example: Ref("Payée") gives "Paid" in English and "Payée" in French.
        // Ref("payée") gives "payée" in both. Reading I._lang here triggers type initialisation if
        // nothing else has touched the class yet.
        return RefMap.TryGetValue(frValue, out var p)
            ? (I._lang == "fr" ? p.Fr : p.En)
            : frValue;
    }

    // Références de base de données connues : « <valeur stockée> » → libellé affiché.
    // Une valeur absente de la table est affichée telle quelle.
    private static readonly Dictionary<string, Pair> RefMap = new()
    {
        ["Prospect"] = new("Prospect", "Prospect"), ["Actif"] = new("Actif", "Active"),
        ["Inactif"] = new("Inactif", "Inactive"), ["Basse"] = new("Basse", "Low"),
        ["Normale"] = new("Normale", "Normal"), ["Haute"] = new("Haute", "High"),
        ["Lead"] = new("Lead", "Lead"), ["Qualification"] = new("Qualification", "Qualification"),
        ["Proposition"] = new("Proposition", "Proposal"), ["Négociation"] = new("Négociation", "Negotiation"),
        ["Gagné"] = new("Gagné", "Won"), ["Perdu"] = new("Perdu", "Lost"),
        ["Brouillon"] = new("Brouillon", "Draft"), ["Émise"] = new("Émise", "Issued"),
        ["Payée"] = new("Payée", "Paid"), ["Annulée"] = new("Annulée", "Cancelled"),
        ["Tous"] = new("Tous", "All"), ["Toutes"] = new("Toutes", "All"),
        ["En retard"] = new("En retard", "Overdue"), ["Résilié"] = new("Résilié", "Terminated"),
        ["Audit ponctuel"] = new("Audit ponctuel", "One-off audit"),
        ["Licence"] = new("Licence", "Licence"), ["Abonnement"] = new("Abonnement", "Subscription"),
        ["Virement"] = new("Virement", "Bank transfer"), ["Carte"] = new("Carte", "Card"),
        ["Chèque"] = new("Chèque", "Cheque"), ["Espèces"] = new("Espèces", "Cash"),
        ["Prélèvement"] = new("Prélèvement", "Direct debit"), ["Autre"] = new("Autre", "Other"),
        ["À la clôture d'une opportunité gagnée"] = new("À la clôture d'une opportunité gagnée", "When an opportunity is won"),
        ["À l'échéance d'un abonnement"] = new("À l'échéance d'un abonnement", "When a subscription is due"),
        ["Les deux"] = new("Les deux", "Both"),
        ["Éditeur (racine)"] = new("Éditeur (racine)", "Publisher (root)"), ["Partenaire"] = new("Partenaire", "Partner"),
        ["Autonome"] = new("Autonome", "Standalone"), ["Non défini"] = new("Non défini", "Undefined"),
    };

    /// <summary>
    /// The single entry point for changing language. The order matters: normalise, skip if
    /// unchanged, update state, persist, then notify. Handlers reacting to the notifications read
    /// the indexer and must already see the new value. The thread culture is not changed here;
    /// ApplyCulture has to be called separately.
    /// </summary>
    public void SetLang(string lang)
    {
        // Any input other than exactly "fr" becomes "en", including null, "FR" or "de". That keeps
        // the two-value invariant of _lang. Example: SetLang("FR") selects English, because the
        // comparison is case-sensitive.
        lang = lang == "fr" ? "fr" : "en";
        // Selecting the current language returns before writing the file or raising events. So
        // repeated clicks on the same option cost nothing and trigger no redraw.
        if (lang == _lang) return;
        // Updated before SaveLang and Raise, so subscribers that read Lang or the indexer during
        // the notifications get the new language.
        _lang = lang;
        // A failed write is swallowed inside SaveLang. The change still applies for this session,
        // but the next start will read the previous choice or fall back to English.
        SaveLang(lang);
        // "Item[]" is the property name that XAML bindings use for indexer bindings. Without it,
        // every label bound through the indexer would keep its old text. The other three names
        // refresh bindings on the language flags. All four are raised synchronously on the calling
        // thread, in this order.
        Raise("Item[]"); Raise(nameof(Lang)); Raise(nameof(IsFrench)); Raise(nameof(IsEnglish));
    }

    /// <summary>
    /// Because _lang always holds one of the two codes, the value passed to SetLang always differs
    /// from the current one. A toggle therefore always persists and always raises the
    /// notifications.
    /// </summary>
    public void Toggle() => SetLang(_lang == "fr" ? "en" : "fr");

    /// <summary>
    /// With no subscribers the event is null and nothing happens. A new args object is created for
    /// each property name.
    /// </summary>
    private void Raise(string prop) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));

    /// <summary>
    /// Recomputed on every access. The path is the roaming application-data folder, then an
    /// application subfolder, then lang.txt. The file holds only the two-letter code that SaveLang
    /// wrote.
    /// </summary>
    private static string LangFile => Path.Combine(
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "SalesGUARD", "lang.txt");

    /// <summary>
    /// Returns only "fr" or "en", whatever the file contains. That is what establishes the
    /// invariant of _lang at start-up. The function is static because it runs inside the
    /// constructor, before the instance is published.
    /// </summary>
    private static string LoadLang()
    {
        // Every exception, whether from missing permissions, a locked file or an invalid path, is
        // swallowed. Start-up therefore never fails over the language preference; it only falls
        // back to English.
        try
        {
            // On first run the file does not exist yet, and execution goes straight to the English
            // default.
            if (File.Exists(LangFile))
            {
                // Trimming and lower-casing accept content such as "FR\r\n" written by hand or by
                // another editor. ToLowerInvariant keeps the comparison independent of the
                // machine's culture.
                var s = File.ReadAllText(LangFile).Trim().ToLowerInvariant();
                // Anything else, such as "de", an empty file or stray text, is ignored in favour
                // of the default below.
                if (s is "fr" or "en") return s;
            }
        }
        catch { }
        // The fallback for a missing file, unexpected content or any read error.
        return "en";
    }

    /// <summary>
    /// Called only from SetLang, and only after a real change. It writes just the two-letter code.
    /// </summary>
    private static void SaveLang(string lang)
    {
        // Persistence failures are swallowed, so a read-only profile or a full disk never
        // interrupts the language switch in progress.
        try
        {
            // Creates the application subfolder on first save and does nothing if it already
            // exists. GetDirectoryName cannot return null here, because LangFile always has a
            // parent folder.
            Directory.CreateDirectory(Path.GetDirectoryName(LangFile)!);
            // Overwrites the whole file with the bare code and no newline. LoadLang trims anyway,
            // so either form reads back correctly.
            File.WriteAllText(LangFile, lang);
        }
        catch { }
    }

    /// <summary>Culture du thread : les string.Format / ToString("N2") du code suivent la langue.</summary>
    public static void ApplyCulture(string lang)
    {
        // A culture that cannot be created is swallowed. Formatting then simply keeps the previous
        // culture.
        try
        {
            // Only "fr" gives French formatting; anything else, null included, gives the United
            // States English culture. Example: 1234.5 formatted with "N2" reads 1 234,50 in
            // French, with a narrow no-break space as the group separator. In English it reads
            // 1,234.50.
            var ci = new CultureInfo(lang == "fr" ? "fr-FR" : "en-US");
            // Sets the process-wide default used by threads that have not had a culture assigned
            // explicitly. A thread whose culture was set directly keeps its own.
            CultureInfo.DefaultThreadCurrentCulture = ci;
            // The UI culture is set together with the formatting culture, so culture-aware lookups
            // follow the same language as number and date formatting.
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }
        catch { }
    }

    /// <summary>Traduit une clé d'interface.</summary>
    public static string T(string key) => I[key];

    /// <summary>Traduit puis formate ( {0} ).</summary>
    public static string T(string key, params object[] args)
    {
        // Resolves through the indexer, so an unknown key yields the key itself. That key then
        // becomes the format string below.
        var s = I[key];
        // Placeholders are filled from args. Example: T("CB.Emitted", "F-001") in English gives "✓
        // Invoice F-001 issued.". If the text has a placeholder with no matching argument, for
        // example a key with {1} called with one value, string.Format throws FormatException. The
        // unformatted text is then returned, braces included, instead of crashing the caller. A
        // call with only a key binds to the single-argument overload and never reaches this code.
        try { return string.Format(s, args); } catch { return s; }
    }

    /// <summary>
    /// The constructor takes French first, then English, and the indexer and Ref read the fields by
    /// name, so swapping the arguments in a table entry swaps the languages on screen. The table
    /// initializers use indexer assignment, so a key written twice does not throw; the later entry
    /// silently replaces the earlier one.
    /// </summary>
    private readonly record struct Pair(string Fr, string En);

    // Clé d'interface → traduction (fr, en).
    // Les libellés de données (valeurs de base) relèvent de Loc.Ref, pas de ce dictionnaire.
    private static readonly Dictionary<string, Pair> Map = new()
    {
        // navigation
        ["Nav.Dashboard"] = new("📊  Tableau de bord", "📊  Dashboard"),
        ["Nav.Clients"] = new("🏢  Clients", "🏢  Clients"),
        ["Nav.ClientsList"] = new("Liste des clients", "Client list"),
        ["Nav.Pipeline"] = new("📈  Pipeline", "📈  Pipeline"),
        ["Nav.Subscriptions"] = new("🔁  Abonnements", "🔁  Subscriptions"),
        ["Nav.Invoices"] = new("🧾  Factures", "🧾  Invoices"),
        ["Nav.InvoicesAll"] = new("Toutes les factures", "All invoices"),
        ["Nav.InvoicesArch"] = new("Archives", "Archives"),
        ["Nav.Quotes"] = new("📝  Devis", "📝  Quotes"),
        ["Nav.QuotesAll"] = new("Tous les devis", "All quotes"),
        ["Nav.QuotesArch"] = new("Archives", "Archives"),
        ["Nav.Tasks"] = new("✅  Tâches", "✅  Tasks"),
        ["Nav.Products"] = new("📦  Produits", "📦  Products"),
        ["Nav.History"] = new("🕘  Historique", "🕘  History"),
        ["Nav.Settings"] = new("⚙\uFE0F  Paramètres", "⚙\uFE0F  Settings"),
        ["Nav.Database"] = new("Base de données", "Database"),
        ["Nav.Company"] = new("Mes infos", "My details"),
        ["Nav.SignatureLic"] = new("Signature & licences", "Signature & licences"),
        ["Nav.About"] = new("ℹ\uFE0F  À propos", "ℹ\uFE0F  About"),
        ["DOC.Open"] = new("Ouvrir la documentation", "Open the documentation"),
        ["Nav.Doc"] = new("Documentation", "Documentation"),
        ["DOC.NotFound"] = new("Documentation introuvable à côté de l'application.", "Documentation not found next to the application."),
        ["Nav.Close"]         = new("Fermer",               "Close"),
        ["Nav.CollapseTip"]   = new("Réduire le menu",       "Collapse menu"),
        ["Nav.ShowMenuTip"]   = new("Afficher le menu",      "Show menu"),
        ["App.Subtitle"]      = new("CRM · suivi commercial", "CRM · sales tracking"),
        ["App.Title"]         = new("CrmGUARD — CRM",        "CrmGUARD — CRM"),

        // boutons et communs
        ["Btn.Save"]          = new("Enregistrer",          "Save"),
        ["Btn.Cancel"]        = new("Annuler",               "Cancel"),
        ["Btn.Delete"]        = new("Supprimer",             "Delete"),
        ["Btn.Add"]           = new("Ajouter",               "Add"),
        ["Btn.Back"]          = new("← Retour",              "← Back"),
        ["Btn.Close"]         = new("Fermer",                "Close"),
        ["Btn.OK"]            = new("OK",                    "OK"),
        ["Btn.Yes"]           = new("Oui",                   "Yes"),
        ["Btn.No"]            = new("Non",                   "No"),
        ["Btn.Reset"]         = new("Réinitialiser",         "Reset"),
        ["Btn.Export"]        = new("Exporter",              "Export"),
        ["Btn.Search"]        = new("Rechercher",            "Search"),
        ["Common.Search"]     = new("Recherche",             "Search"),
        ["Common.All"]        = new("Tous",                  "All"),
        ["Common.None"]       = new("Aucun",                 "None"),
        ["Common.Yes"]        = new("Oui",                   "Yes"),
        ["Common.No"]         = new("Non",                   "No"),
        ["Common.Loading"]    = new("Chargement…",           "Loading…"),
        ["Common.Language"]   = new("Langue",                "Language"),
        ["Page.Prev"]         = new("◀ Précédent",           "◀ Previous"),
        ["Page.Next"]         = new("Suivant ▶",             "Next ▶"),
        ["Page.Size"]         = new("Par page",              "Per page"),

        // personnalisation
        ["Nav.Billing"]       = new("Facturation",                 "Billing"),
        ["PERS.Title"]        = new("Personnalisation de l'application", "Application customisation"),
        ["PERS.Hint"]         = new("Nom et slogan affichés au démarrage et en haut du menu. Laisser vide pour conserver les valeurs par défaut.",
                                    "Name and slogan shown at startup and at the top of the menu. Leave empty to keep the defaults."),
        ["PERS.Name"]         = new("Nom de l'application",        "Application name"),
        ["PERS.Slogan"]       = new("Slogan",                      "Slogan"),
        ["PERS.Apply"]         = new("Valider",                     "Apply"),
        ["PERS.Saved"]         = new("✓ Enregistré",                "✓ Saved"),

        // base de données
        ["DB.Connected"]      = new("Connectée",            "Connected"),
        ["DB.Error"]          = new("Erreur",               "Error"),

        // ===== pages =====
        ["BILL.Subtitle"]     = new("Modèle de facture, numérotation, TVA et facturation automatique.", "Invoice template, numbering, VAT and automatic billing."),
        ["BILL.AutoOn"]       = new("Un brouillon de facture est créé automatiquement selon ce déclencheur — à la clôture d'une opportunité gagnée et/ou à l'échéance d'un abonnement. Rien n'est émis d'office : vous complétez et émettez le brouillon vous-même depuis Factures.", "A draft invoice is created automatically per this trigger — when an opportunity is won and/or when a subscription is due. Nothing is issued automatically: you complete and issue the draft yourself from Invoices."),
        ["BILL.AutoOff"]      = new("Facturation manuelle. Activez la case pour créer automatiquement un brouillon à chaque opportunité gagnée ou abonnement échu.", "Manual billing. Tick the box to automatically create a draft for each won opportunity or due subscription."),
        ["BILL.NeedNameForPreview"] = new("Renseignez au moins la raison sociale (dans Mes infos) pour un aperçu représentatif.", "Enter at least the legal name (in My details) for a representative preview."),
        ["BILL.PreviewOpened"] = new("Aperçu ouvert dans votre navigateur — imprimable et exportable en PDF.", "Preview opened in your browser — printable and exportable as PDF."),
        ["BILL.Saved"]        = new("✓ Enregistré. Prochaine facture : ", "✓ Saved. Next invoice: "),

        ["CS.NameRequired"]   = new("La raison sociale est obligatoire.", "The legal name is required."),
        ["CS.Saved"]          = new("✓ Enregistré.", "✓ Saved."),
        ["CS.AllFiles"]       = new("Tous les fichiers", "All files"),
        ["CS.ChooseLogo"]     = new("Choisir le logo", "Choose the logo"),

        ["LIC.RoleUndefined"] = new("Rôle de signature non défini — voir Paramètres ▸ Signature.", "Signing role undefined — see Settings ▸ Signature."),
        ["LIC.EditorLine"]    = new("Émetteur : {0} · signature par la racine.", "Issuer: {0} · signed by the root."),
        ["LIC.NoKit"]         = new("Poste {0} — aucun kit installé.", "{0} machine — no kit installed."),
        ["LIC.UnderCert"]     = new("Sous certificat de {0} · produits : {1} · ≤ {2} postes", "Under certificate from {0} · products: {1} · ≤ {2} seats"),

        ["SIG.PartnerAnnual"] = new("Partenaire (annuel)", "Partner (annual)"),
        ["SIG.StandalonePerp"]= new("Autonome (perpétuel)", "Standalone (perpetual)"),
        ["SIG.ModeLocked"]    = new("Ce poste est en mode « {0} » (verrouillé).", "This machine is in « {0} » mode (locked)."),
        ["SIG.NoRole"]        = new("Aucun rôle défini pour ce poste.", "No role defined for this machine."),
        ["SIG.SetRoleTitle"]  = new("Définir le rôle du poste", "Set the machine's role"),
        ["SIG.SetRoleMsg"]    = new("Ce poste sera « {0} ». Ce choix est définitif et ne pourra plus être modifié.", "This machine will be « {0} ». This choice is final and cannot be changed."),
        ["SIG.RootActive"]    = new("Racine active · émetteur : {0}.", "Root active · issuer: {0}."),
        ["SIG.NeedIssuer"]    = new("Indiquez le nom de l'émetteur.", "Enter the issuer name."),
        ["SIG.NeedPass6"]     = new("Choisissez une phrase de passe d'au moins 6 caractères.", "Choose a passphrase of at least 6 characters."),
        ["SIG.NeedExpiry"]    = new("Indiquez une échéance (ou choisissez le type Autonome pour un certificat perpétuel).", "Enter an expiry date (or choose the Standalone type for a perpetual certificate)."),
        ["SIG.BadExpiry"]     = new("Échéance invalide (AAAA-MM-JJ).", "Invalid expiry date (YYYY-MM-DD)."),
        ["SIG.PerpNoRenew"]   = new("Ce certificat est perpétuel : il n'a pas d'échéance à renouveler.", "This certificate is perpetual: it has no expiry to renew."),
        ["SIG.KitInstalled"]  = new("Kit installé · titulaire : {0} · produits : {1} ", "Kit installed · holder: {0} · products: {1} "),
        ["SIG.SeatCap"]       = new("· ≤ {0} postes", "· ≤ {0} seats"),
        ["SIG.Perp"]          = new(" · perpétuel", " · perpetual"),
        ["SIG.ExpiryOn"]      = new(" · échéance {0}", " · expires {0}"),
        ["SIG.Copied"]        = new("Copié.", "Copied."),

        ["CB.Archive"]               = new("🗄 Archiver", "🗄 Archive"),
        ["CB.Unarchive"]             = new("🗄 Désarchiver", "🗄 Unarchive"),
        ["CB.VatLabel"]              = new("TVA ", "VAT "),
        ["CB.InvoicePrefix"]         = new("Facture ", "Invoice "),
        ["CB.InvoiceDraft"]          = new("Brouillon de facture", "Invoice draft"),
        ["CB.NewClient"]             = new("Nouveau client", "New client"),
        ["CB.NewContact"]            = new("Nouveau contact", "New contact"),
        ["CB.At"]                    = new("chez ", "at "),
        ["CB.NewInvoice"]            = new("Nouvelle facture", "New invoice"),
        ["CB.ArchivedInvoices"]      = new("Factures archivées", "Archived invoices"),
        ["CB.Invoices"]              = new("Factures", "Invoices"),
        ["CB.EmitTitle"]             = new("Émettre la facture", "Issue the invoice"),
        ["CB.Emitted"]               = new("✓ Facture {0} émise.", "✓ Invoice {0} issued."),
        ["CB.DeleteTitle"]           = new("Supprimer la facture", "Delete the invoice"),
        ["CB.DeleteBody"]            = new("La facture {0} sera supprimée définitivement.", "Invoice {0} will be permanently deleted."),

        // QuotesPage
        ["Q.Title"]                  = new("Devis", "Quotes"),
        ["Q.TitleArch"]              = new("Devis archivés", "Archived quotes"),
        ["Q.New"]                    = new("Nouveau devis", "New quote"),
        ["Q.Draft"]                  = new("Brouillon de devis", "Quote draft"),
        ["Q.NumPrefix"]              = new("Devis ", "Quote "),
        ["Q.Quote"]                  = new("Devis", "Quote"),
        ["Q.Profile"]                = new("Profil", "Profile"),
        ["Q.ProfileTip"]             = new("Décide du catalogue proposé et de l'intitulé du document.", "Sets the catalogue shown and the document heading."),
        ["Q.ValidUntil"]             = new("Valable jusqu'au", "Valid until"),
        ["Q.Catalogue"]              = new("Catalogue — cochez les prestations", "Catalogue — tick the items"),
        ["Q.CatalogueHint"]          = new("Prestations du catalogue pour ce profil. Cochez, puis ajoutez les lignes.", "Catalogue items for this profile. Tick them, then add the lines."),
        ["Q.AddChecked"]             = new("Ajouter les lignes cochées", "Add ticked lines"),
        ["Q.Website"]                = new("Site web à la marque (offert)", "Branded website (included)"),
        ["Q.WebsiteLine"]            = new("Site web professionnel à votre marque — domaine, hébergement et maintenance compris", "Professional branded website — domain, hosting and upkeep included"),
        ["Q.Accepted"]               = new("Marquer accepté", "Mark accepted"),
        ["Q.Refused"]                = new("Marquer refusé", "Mark refused"),
        ["Q.ToInvoice"]              = new("Convertir en facture", "Convert to invoice"),
        ["Q.Send"]                   = new("Émettre", "Issue"),
        ["Q.SendTip"]                = new("Attribue le numéro définitif et passe le devis en « Envoyé ».", "Assigns the final number and marks the quote as sent."),
        ["Q.QuoteArchived"]          = new("Devis archivé", "Quote archived"),
        ["Q.Count"]                  = new(" devis", " quote(s)"),
        ["Q.OfWhichDrafts"]          = new(" — dont ", " — incl. "),
        ["Q.Drafts"]                 = new(" brouillon(s)", " draft(s)"),

        ["QCB.SelectQuote"]          = new("Sélectionnez un devis.", "Select a quote."),
        ["QCB.ChooseClient"]         = new("Choisissez un client.", "Choose a client."),
        ["QCB.AddLine"]              = new("Ajoutez au moins une ligne.", "Add at least one line."),
        ["QCB.SelectLine"]           = new("Sélectionnez une ligne.", "Select a line."),
        ["QCB.TickSomething"]        = new("Cochez au moins une prestation.", "Tick at least one item."),
        ["QCB.Saved"]                = new("✓ Enregistré.", "✓ Saved."),
        ["QCB.EmitTitle"]            = new("Émettre le devis", "Issue the quote"),
        ["QCB.EmitBody"]             = new("Le numéro définitif sera attribué et le compteur incrémenté. Cette opération ne s'annule pas.", "The final number will be assigned and the counter incremented. This cannot be undone."),
        ["QCB.Emitted"]              = new("✓ Devis {0} émis.", "✓ Quote {0} issued."),
        ["QCB.DeleteTitle"]          = new("Supprimer le devis", "Delete the quote"),
        ["QCB.DeleteBody"]           = new(" sera supprimé définitivement.", " will be permanently deleted."),
        ["QCB.ThisDraft"]            = new("Ce brouillon", "This draft"),
        ["QCB.TheQuote"]             = new("Le devis ", "Quote "),
        ["QCB.PreviewOpened"]        = new("Aperçu ouvert — imprimable et exportable en PDF.", "Preview opened — printable and exportable to PDF."),
        ["QCB.PreviewFailed"]        = new("Aperçu impossible : ", "Preview failed: "),
        ["QCB.ExportHint"]           = new("Choisissez « Enregistrer au format PDF » dans la boîte d'impression.", "Choose “Save as PDF” in the print dialog."),
        ["QCB.ConvertTitle"]         = new("Convertir en facture", "Convert to invoice"),
        ["QCB.ConvertBody"]          = new("Une facture brouillon reprenant ce devis sera créée. Vous pourrez la relire avant émission.", "A draft invoice mirroring this quote will be created. You can review it before issuing."),
        ["QCB.Converted"]            = new("✓ Facture brouillon {0} créée depuis ce devis.", "✓ Draft invoice {0} created from this quote."),
        ["QCB.AlreadyInvoiced"]      = new("Ce devis a déjà une facture liée.", "This quote already has a linked invoice."),
        ["QCB.AcceptFirst"]          = new("Marquez d'abord le devis accepté.", "Mark the quote accepted first."),
        ["QCB.MarkedAccepted"]       = new("✓ Devis marqué accepté.", "✓ Quote marked accepted."),
        ["QCB.MarkedRefused"]        = new("✓ Devis marqué refusé.", "✓ Quote marked refused."),
        ["QCB.BackToList"]           = new("✓ Devis remis dans la liste courante.", "✓ Quote moved back to the current list."),
        ["QCB.Free"]                 = new("offert", "included"),
        ["QCB.OnIssue"]              = new("attribué à l'émission", "assigned on issue"),

        // CRUD / combos divers
        ["CB.NewOpportunity"]        = new("Nouvelle opportunité", "New opportunity"),
        ["CB.EditOpportunity"]       = new("Modifier l'opportunité", "Edit opportunity"),
        ["CB.NewProduct"]            = new("Nouveau produit", "New product"),
        ["CB.EditProduct"]           = new("Modifier le produit", "Edit product"),
        ["CB.NewSubscription"]       = new("Nouvel abonnement", "New subscription"),
        ["CB.EditSubscription"]      = new("Modifier l'abonnement", "Edit subscription"),
        ["CB.NewTask"]               = new("Nouvelle tâche", "New task"),
        ["CB.EditTask"]              = new("Modifier la tâche", "Edit task"),
        ["CB.RenewalPrefix"]         = new("Renouvellement · ", "Renewal · "),
        ["CB.KitReadyPrefix"]        = new("Kit prêt · ", "Kit ready · "),
        ["CB.LicencePrefix"]         = new("Licence · ", "Licence · "),
        ["CB.CreatedOn"]             = new("créé le", "created on"),
        ["CB.SelectInvoice"]         = new("Sélectionnez une facture.", "Select an invoice."),
        ["CB.InvoiceAlreadyPaid"]    = new("Cette facture est déjà réglée.", "This invoice is already paid."),
        ["CB.InvoiceAlreadyPaid2"]   = new("Cette facture est déjà payée.", "This invoice is already paid."),
        ["CB.InvoiceCancelled"]      = new("Cette facture est annulée.", "This invoice is cancelled."),
        ["CB.IssueBeforeRemind"]     = new("Émettez d'abord la facture avant de relancer.", "Issue the invoice before sending a reminder."),
        ["CB.SelectInvoiceExport"]   = new("Sélectionnez une facture à exporter.", "Select an invoice to export."),
        ["CB.SelectInvoiceRemind"]   = new("Sélectionnez une facture à relancer.", "Select an invoice to send a reminder for."),
        ["CB.PreviewOpened"]         = new("Aperçu ouvert — imprimable et exportable en PDF.", "Preview opened — printable and exportable as PDF."),
        ["CB.PreviewFailed"]         = new("Aperçu impossible : ", "Preview failed: "),
        ["CB.ExportPdfHint"]         = new("Export PDF : choisissez « Enregistrer au format PDF » dans la fenêtre d'impression.", "PDF export: choose “Save as PDF” in the print dialog."),
        ["CB.ExportFailed"]          = new("Export impossible : ", "Export failed: "),
        ["CB.MailFailed"]            = new("Impossible d'ouvrir la messagerie : ", "Could not open the mail client: "),
        ["CB.BackToList"]            = new("✓ Facture remise dans la liste courante.", "✓ Invoice returned to the current list."),
        ["CB.SelectClient"]          = new("Sélectionnez un client.", "Select a client."),
        ["CB.TitleRequired"]         = new("Le titre est obligatoire.", "The title is required."),
        ["CB.ErrorPrefix"]           = new("Erreur : ", "Error: "),
        ["CB.DbPrefix"]              = new("Base de données : ", "Database: "),
        ["S.1000derniresactionsenreg"] = new("1000 dernières actions enregistrées", "Last 1000 recorded actions"),
        ["S.1Lekitdactivation"] = new("1 · Le kit d'activation", "1 · The activation kit"),
        ["S.2Laphrasedepasse"] = new("2 · La phrase de passe", "2 · The passphrase"),
        ["S.3Messagecopierpourlebnfi"] = new("3 · Message à copier pour le bénéficiaire", "3 · Message to copy for the recipient"),
        ["S.AAAAMMJJ"] = new("AAAA-MM-JJ", "YYYY-MM-DD"),
        ["S.AAAAMMJJLaisservidepouru"] = new("AAAA-MM-JJ. Laisser vide pour un certificat perpétuel (autonome).", "YYYY-MM-DD. Leave empty for a perpetual certificate (standalone)."),
        ["S.Abonnementlicence"] = new("Abonnement / licence", "Subscription / licence"),
        ["S.Abonnements"] = new("Abonnements", "Subscriptions"),
        ["S.Abonnementsetlicences"] = new("Abonnements et licences", "Subscriptions and licences"),
        ["S.Action"] = new("Action", "Action"),
        ["S.Adresse"] = new("Adresse", "Address"),
        ["S.Adressedefacturation"] = new("Adresse de facturation", "Billing address"),
        ["S.Afficherlestchestermines"] = new("Afficher les tâches terminées", "Show completed tasks"),
        ["S.Ajouter"] = new("+ Ajouter", "+ Add"),
        ["S.Ajouter2"] = new("Ajouter", "Add"),
        ["S.Ajouterenligne"] = new("Ajouter en ligne", "Add inline"),
        ["S.Ajouteruntype"] = new("Ajouter un type", "Add a type"),
        ["S.Anne"] = new("Année", "Year"),
        ["S.Annedecration"] = new("Année de création", "Year founded"),
        ["S.Annuler"] = new("Annuler", "Cancel"),
        ["S.Aperu"] = new("👁 Aperçu", "👁 Preview"),
        ["S.Archivage"] = new("Archivage", "Archiving"),
        ["S.Attribuelenumrodfinitife"] = new("Attribue le numéro définitif et passe la facture en Émise", "Assigns the final number and sets the invoice to Issued"),
        ["S.Aucuneopportunitouverte"] = new("Aucune opportunité ouverte.", "No open opportunities."),
        ["S.AucuneracinesurceposteCr"] = new("Aucune racine sur ce poste. Créez-la une fois : c'est elle qui signe tout. Sauvegardez ensuite le dossier de données — une racine perdue ne se récupère pas.", "No root on this machine. Create it once: it signs everything. Then back up the data folder — a lost root cannot be recovered."),
        ["S.Aucunetcheenretard"] = new("Aucune tâche en retard.", "No overdue tasks."),
        ["S.Aucuneventegagnecetteann"] = new("Aucune vente gagnée cette année.", "No deals won this year."),
        ["S.Aucuneventegagnesurlapri"] = new("Aucune vente gagnée sur la période.", "No deals won in the period."),
        ["S.Auto"] = new("Auto", "Auto"),
        ["S.Autonomekitperptuel"] = new("Autonome — kit perpétuel", "Standalone — perpetual kit"),
        ["S.Autorisercebnficiairedlg"] = new("Autoriser ce bénéficiaire à déléguer (créer ses propres sous-partenaires)", "Allow this recipient to delegate (create their own sub-partners)"),
        ["S.BIC"] = new("BIC", "BIC"),
        ["S.Banque"] = new("Banque", "Bank"),
        ["S.BasededonneslocaleSQLite"] = new("• Base de données locale SQLite, créée automatiquement — aucun serveur.", "• Local SQLite database, created automatically — no server."),
        ["S.Bnficiaires"] = new("Bénéficiaires", "Recipients"),
        ["S.Bondecommandedevismarch"] = new("Bon de commande, devis, marché…", "Purchase order, quote, contract…"),
        ["S.CAgagnanne"] = new("CA gagné (année)", "Revenue won (year)"),
        ["S.CAgagnparproduitanneenco"] = new("CA gagné par produit (année en cours)", "Revenue won by product (current year)"),
        ["S.CRMdebureaumonoutilisate"] = new("CRM de bureau mono-utilisateur : clients, contacts, opportunités, devis et factures — pour le suivi commercial de toute activité, quels que soient vos produits ou services.", "Single-user desktop CRM: clients, contacts, opportunities, quotes and invoices — sales tracking for any business, whatever your products or services."),
        ["S.Capitalsocial"] = new("Capital social", "Share capital"),
        ["S.Caractristiques"] = new("Caractéristiques", "Features"),
        ["S.Catalogueproduits"] = new("Catalogue produits", "Product catalogue"),
        ["S.Cesinformationsfigurents"] = new("Ces informations figurent sur chaque facture émise.", "This information appears on every issued invoice."),
        ["S.Changerlemplacement"] = new("Changer l'emplacement…", "Change location…"),
        ["S.Choisirunfichier"] = new("📂 Choisir un fichier…", "📂 Choose a file…"),
        ["S.Client"] = new("Client *", "Client *"),
        ["S.Client2"] = new("Client", "Client"),
        ["S.Clientoptionnel"] = new("Client (optionnel)", "Client (optional)"),
        ["S.Clients"] = new("Clients", "Clients"),
        ["S.Cliquezsuruncontactpourl"] = new("Cliquez sur un contact pour l'ouvrir", "Click a contact to open it"),
        ["S.Clracine"] = new("Clé racine", "Root key"),
        ["S.Clture"] = new("Clôture", "Closing"),
        ["S.Code"] = new("Code *", "Code *"),
        ["S.Code2"] = new("Code", "Code"),
        ["S.CodeduproduitexENTRALICC"] = new("Code du produit (ex. ENTRA-LIC). Côté partenaire, limité au certificat.", "Product code (e.g. ENTRA-LIC). For partners, limited to the certificate."),
        ["S.Codepostal"] = new("Code postal", "Postal code"),
        ["S.CodepostalVille"] = new("Code postal / Ville", "Postal code / City"),
        ["S.CodesproduitsexENTRALICA"] = new("Codes produits, ex. ENTRA-LIC, AD-LIC, AZ-LIC", "Product codes, e.g. ENTRA-LIC, AD-LIC, AZ-LIC"),
        ["S.Collezlecontenudukitreud"] = new("Collez le contenu du kit reçu de l'éditeur, ou choisissez le fichier. Vous saisirez la phrase de passe au moment d'émettre une licence.", "Paste the contents of the kit received from the publisher, or choose the file. You will enter the passphrase when issuing a licence."),
        ["S.Collezunfichierdelicence"] = new("Collez un fichier de licence pour contrôler sa signature, son certificat et ses dates contre la racine connue de ce poste.", "Paste a licence file to check its signature, certificate and dates against the root known to this machine."),
        ["S.Commepartenairemaissansc"] = new("Comme partenaire, mais sans échéance : mon kit ne se renouvelle pas.", "Like a partner, but with no expiry: my kit does not renew."),
        ["S.Compresser"] = new("Compresser", "Compact"),
        ["S.Contact"] = new("Contact", "Contact"),
        ["S.Contacts"] = new("Contacts", "Contacts"),
        ["S.Copielintgralitdelabased"] = new("Copie l'intégralité de la base dans un fichier .db à l'emplacement de votre choix, ou restaure une sauvegarde existante (écrase les données actuelles).", "Copies the entire database to a .db file at a location of your choice, or restores an existing backup (overwrites current data)."),
        ["S.Copier"] = new("📋 Copier", "📋 Copy"),
        ["S.Copierlaclpublique"] = new("📋 Copier la clé publique", "📋 Copy the public key"),
        ["S.Copierlaphrase"] = new("📋 Copier la phrase", "📋 Copy the passphrase"),
        ["S.Copierlemessage"] = new("📋 Copier le message", "📋 Copy the message"),
        ["S.Copiesconserver"] = new("Copies à conserver :", "Copies to keep:"),
        ["S.Crerlaracine"] = new("Créer la racine", "Create the root"),
        ["S.Crerunesauvegarde"] = new("Créer une sauvegarde", "Create a backup"),
        ["S.Creunefacturereprenantlo"] = new("Crée une facture reprenant l'opportunité sélectionnée", "Creates an invoice from the selected opportunity"),
        ["S.Crezuneopportunitdepuisu"] = new("Créez une opportunité depuis une fiche client.", "Create an opportunity from a client record."),
        ["S.Crle"] = new("Créé le", "Created on"),
        ["S.Date"] = new("Date", "Date"),
        ["S.Datedecltureprvue"] = new("Date de clôture prévue", "Expected closing date"),
        ["S.Datededbut"] = new("Date de début *", "Start date *"),
        ["S.Datedefin"] = new("Date de fin *", "End date *"),
        ["S.Dbut"] = new("Début", "Start"),
        ["S.Dclencheur"] = new("Déclencheur :", "Trigger:"),
        ["S.Devise"] = new("Devise", "Currency"),
        ["S.Dfinircerledfinitif"] = new("Définir ce rôle (définitif)", "Set this role (final)"),
        ["S.Dlaidepaiementjours"] = new("Délai de paiement (jours)", "Payment term (days)"),
        ["S.Doublecliquezpourcopiere"] = new("Double-cliquez pour copier / enregistrer le fichier de licence", "Double-click to copy / save the licence file"),
        ["S.Doublecliquezpourouvrirl"] = new("Double-cliquez pour ouvrir la facture", "Double-click to open the invoice"),
        ["S.Doublecliquezpourrenouve"] = new("Double-cliquez pour renouveler le certificat", "Double-click to renew the certificate"),
        ["S.Dsignation"] = new("Désignation", "Description"),
        ["S.Dtail"] = new("Détail", "Detail"),
        ["S.Email"] = new("Email", "Email"),
        ["S.Enattente"] = new("En attente", "Pending"),
        ["S.Encaiss"] = new("Encaissé", "Collected"),
        ["S.Enregistrer"] = new("Enregistrer", "Save"),
        ["S.Enregistrerlecert"] = new("💾 Enregistrer le .cert…", "💾 Save the .cert…"),
        ["S.Enregistrerlekit"] = new("💾 Enregistrer le .kit…", "💾 Save the .kit…"),
        ["S.Enregistrerlelic"] = new("💾 Enregistrer le .lic…", "💾 Save the .lic…"),
        ["S.Enretard"] = new("En retard", "Overdue"),
        ["S.Environnement"] = new("Environnement", "Environment"),
        ["S.Environnements"] = new("Environnements", "Environments"),
        ["S.Escompte"] = new("Escompte", "Early-payment discount"),
        ["S.ExAuditEntraGUARDtenantp"] = new("Ex : Prestation de conseil — mission mars", "e.g. Consulting engagement — March"),
        ["S.ExBE0123456789"] = new("Ex. BE 0123.456.789", "e.g. BE 0123.456.789"),
        ["S.ExEntraGUARD"] = new("Ex : Prestation de conseil", "e.g. Consulting service"),
        ["S.ExSurveillancecontinueFo"] = new("Ex : Surveillance continue, Formation, Forfait de remédiation", "e.g. Continuous monitoring, Training, Remediation package"),
        ["S.Expirele"] = new("Expire le *", "Expires on *"),
        ["S.Expirele2"] = new("Expire le", "Expires on"),
        ["S.ExportCSV"] = new("⤓ Export CSV", "⤓ Export CSV"),
        ["S.ExporterCSV"] = new("Exporter CSV", "Export CSV"),
        ["S.ExporterPDF"] = new("⤓ Exporter PDF", "⤓ Export PDF"),
        ["S.EnvoyerEmail"] = new("✉ Envoyer par e-mail", "✉ Send by e-mail"),
        ["MAIL.QuoteSubject"] = new("Devis {0} — {1}", "Quote {0} — {1}"),
        ["MAIL.QuoteBody"] = new("Bonjour,\n\nVeuillez trouver ci-joint notre devis {0} d'un montant de {1} € TTC, valable jusqu'au {2}.\n\nNous restons à votre disposition pour toute question.\n\nCordialement,\n{3}",
                                 "Hello,\n\nPlease find attached our quote {0} for {1} € (incl. VAT), valid until {2}.\n\nWe remain at your disposal for any question.\n\nBest regards,\n{3}"),
        ["MAIL.InvoiceSubject"] = new("Facture {0} — {1}", "Invoice {0} — {1}"),
        ["MAIL.InvoiceBody"] = new("Bonjour,\n\nVeuillez trouver ci-joint notre facture {0} d'un montant de {1} € TTC, payable pour le {2}.\n\nNous vous remercions de votre confiance.\n\nCordialement,\n{3}",
                                   "Hello,\n\nPlease find attached our invoice {0} for {1} € (incl. VAT), due by {2}.\n\nThank you for your business.\n\nBest regards,\n{3}"),
        ["MAIL.NoEmail"] = new("Le client n'a pas d'adresse e-mail : renseignez-la dans sa fiche.", "This client has no e-mail address: fill it in on the client record."),
        ["MAIL.Opened"] = new("✓ Message préparé dans votre messagerie — relisez puis envoyez.", "✓ Message prepared in your mail client — review then send."),
        ["MAIL.Fallback"] = new("Messagerie non compatible : message ouvert sans pièce jointe — le PDF est dans le dossier ouvert, glissez-le dans le message.",
                                "Mail client not compatible: message opened without attachment — the PDF is in the opened folder, drag it into the message."),
        ["PDF.Saved"] = new("✓ PDF enregistré : {0}", "✓ PDF saved: {0}"),
        ["PDF.Failed"] = new("Export PDF direct impossible ({0}) — ouverture de l'aperçu imprimable.", "Direct PDF export unavailable ({0}) — opening the printable preview."),
        ["S.Facturation"] = new("Facturation", "Billing"),
        ["S.Facturationautomatique"] = new("Facturation automatique", "Automatic billing"),
        ["S.Facture"] = new("Facture", "Invoice"),
        ["S.Facturearchive"] = new("Facture archivée", "Archived invoice"),
        ["S.Facturer"] = new("🧾 Facturer", "🧾 Create invoice"),
        ["S.Factures"] = new("Factures", "Invoices"),
        ["S.Fait"] = new("Fait", "Done"),
        ["S.Fichierdelicence"] = new("Fichier de licence", "Licence file"),
        ["S.Fichierderenouvellement"] = new("Fichier de renouvellement", "Renewal file"),
        ["S.Figelacrationunefacturen"] = new("Figée à la création : une facture ne doit pas se réécrire si la fiche client change", "Frozen at creation: an invoice must not change if the client record changes"),
        ["S.Fin"] = new("Fin", "End"),
        ["S.Fonction"] = new("Fonction", "Role"),
        ["S.Fonctionnementhorsligne"] = new("• Fonctionnement hors ligne.", "• Works offline."),
        ["S.FormatAAAAMMJJ"] = new("Format AAAA-MM-JJ", "Format YYYY-MM-DD"),
        ["S.Formejuridique"] = new("Forme juridique", "Legal form"),
        ["S.Glissezdposezlescartespo"] = new("Glissez-déposez les cartes pour changer d'étape · double-clic pour modifier", "Drag and drop cards to change stage · double-click to edit"),
        ["S.Gnrelecoupledeclsdubnfic"] = new("Génère le couple de clés du bénéficiaire, signe son certificat, et produit un kit d'activation + une phrase de passe. Transmettez-les par deux canaux différents. Le bénéficiaire ne vous renvoie jamais rien.", "Generates the recipient's key pair, signs their certificate, and produces an activation kit + a passphrase. Send them through two different channels. The recipient never sends anything back."),
        ["S.Gnrerlekitdactivation"] = new("Générer le kit d'activation", "Generate the activation kit"),
        ["S.Gnrerlerenouvellement"] = new("Générer le renouvellement", "Generate the renewal"),
        ["S.Historique"] = new("Historique", "History"),
        ["S.IBAN"] = new("IBAN", "IBAN"),
        ["S.Identifiant"] = new("Identifiant", "Identifier"),
        ["S.ImporterCSV"] = new("Importer CSV", "Import CSV"),
        ["S.Importerlerenouvellement"] = new("Importer le renouvellement", "Import the renewal"),
        ["S.Information"] = new("Information", "Information"),
        ["S.Informations"] = new("Informations", "Information"),
        ["S.Informationssurlapplicat"] = new("Informations sur l'application", "Application information"),
        ["S.Installerlekit"] = new("Installer le kit", "Install the kit"),
        ["S.Jecrelaracinejeproduisle"] = new("Je crée la racine, je produis les kits d'activation des partenaires et des acheteurs autonomes, et j'émets des licences directes. C'est le poste maître.", "I create the root, produce activation kits for partners and standalone buyers, and issue direct licences. This is the master machine."),
        ["S.Jinstallelekitfourniparl"] = new("J'installe le kit fourni par l'éditeur et j'émets des licences pour mes clients, dans les limites de mon certificat annuel.", "I install the kit provided by the publisher and issue licences for my clients, within the limits of my annual certificate."),
        ["S.Kitdactivation"] = new("Kit d'activation", "Activation kit"),
        ["S.Labasenapasputreinitiali"] = new("La base n'a pas pu être initialisée au démarrage. Relancez l'application ; si le problème persiste, vérifiez les droits d'écriture du dossier de l'application.", "The database could not be initialised at startup. Restart the application; if the problem persists, check write permissions on the application folder."),
        ["S.Laclpubliqueracineestemb"] = new("La clé publique racine est embarquée dans EntraGUARD, AdGUARD et AzureGUARD pour vérifier les licences. Copiez-la si vous devez la ré-embarquer.", "The root public key is embedded in EntraGUARD, AdGUARD and AzureGUARD to verify licences. Copy it if you need to re-embed it."),
        ["S.Larvocationestlocaleelle"] = new("La révocation est locale : elle bloque la reconduction et le suivi. Le fichier déjà remis reste valide hors ligne.", "Revocation is local: it blocks renewal and tracking. A file already delivered remains valid offline."),
        ["S.Lekitetlaphrasedepassene"] = new("Le kit et la phrase de passe ne doivent jamais voyager ensemble. Envoyez le fichier par un canal (e-mail, espace partagé) et la phrase de passe par un autre (téléphone, SMS). La phrase n'est affichée qu'ici : notez-la maintenant.", "The kit and the passphrase must never travel together. Send the file through one channel (email, shared space) and the passphrase through another (phone, SMS). The passphrase is shown only here: note it now."),
        ["S.Lenomquifigureracommemet"] = new("Le nom qui figurera comme émetteur sur les licences", "The name that will appear as issuer on the licences"),
        ["S.Lesplusimportantes"] = new("Les plus importantes", "The most important"),
        ["S.Licence"] = new("Licence", "Licence"),
        ["S.Licences"] = new("Licences", "Licences"),
        ["S.Licencesampcertificatssu"] = new("Licences & certificats à surveiller", "Licences & certificates to watch"),
        ["S.Licencesencours"] = new("Licences en cours", "Active licences"),
        ["S.Licencessignescryptograp"] = new("• Licences signées cryptographiquement, vérifiables hors ligne.", "• Cryptographically signed licences, verifiable offline."),
        ["S.Lignes"] = new("Lignes", "Lines"),
        ["S.Lignevide"] = new("＋ Ligne vide", "＋ Empty line"),
        ["S.LinkedIn"] = new("LinkedIn", "LinkedIn"),
        ["S.LinkedInsitem365expertis"] = new("LinkedIn, site dravitra, bouche-à-oreille…", "LinkedIn, dravitra site, word of mouth…"),
        ["S.Logo"] = new("Logo", "Logo"),
        ["S.Manuel"] = new("Manuel", "Manual"),
        ["S.Marquerpaye"] = new("✓ Marquer payée", "✓ Mark as paid"),
        ["S.Masocit"] = new("Ma société", "My company"),
        ["S.Mentionimprimesurlafactu"] = new("Mention imprimée sur la facture, ex. « Tout retard de paiement entraîne… »", "Note printed on the invoice, e.g. “Late payment incurs…”"),
        ["S.Mentionsdepieddefacture"] = new("Mentions de pied de facture", "Invoice footer notes"),
        ["S.Mesinfos"] = new("Mes infos", "My details"),
        ["S.Mobile"] = new("Mobile", "Mobile"),
        ["S.Modifier"] = new("Modifier", "Edit"),
        ["S.Modledefacture"] = new("Modèle de facture", "Invoice template"),
        ["S.Montant"] = new("Montant", "Amount"),
        ["S.Montant2"] = new("Montant (€)", "Amount (€)"),
        ["S.Montantpriode"] = new("Montant (€ / période)", "Amount (€ / period)"),
        ["S.Moyendepaiement"] = new("Moyen de paiement", "Payment method"),
        ["S.NTVA"] = new("N° TVA", "VAT no."),
        ["S.NTVAduclient"] = new("N° TVA du client", "Client VAT no."),
        ["S.NdentrepriseSIREN"] = new("N° d'entreprise / SIREN", "Company no. / registration"),
        ["S.Nom"] = new("Nom", "Name"),
        ["S.Nom2"] = new("Nom *", "Name *"),
        ["S.Nomdelmetteur"] = new("Nom de l'émetteur *", "Issuer name *"),
        ["S.Nomdupartenaireoudelache"] = new("Nom du partenaire ou de l'acheteur autonome", "Name of the partner or standalone buyer"),
        ["S.Nomsecteurpaystagsouemai"] = new("Nom, secteur, pays, tags ou email", "Name, sector, country, tags or email"),
        ["S.Nomsocit"] = new("Nom / société *", "Name / company *"),
        ["S.Notes"] = new("Notes", "Notes"),
        ["S.Notesinternes"] = new("Notes internes", "Internal notes"),
        ["S.Nouveaubnficiairepartena"] = new("Nouveau bénéficiaire (partenaire ou autonome)", "New recipient (partner or standalone)"),
        ["S.Nouveauclient"] = new("+ Nouveau client", "+ New client"),
        ["S.Nouvellechance"] = new("Nouvelle échéance *", "New expiry *"),
        ["S.Nouvellefacture"] = new("+ Nouvelle facture", "+ New invoice"),
        ["S.Nouvellefacture2"] = new("＋ Nouvelle facture", "＋ New invoice"),
        ["S.Nouvellelicence"] = new("Nouvelle licence", "New licence"),
        ["S.Nouvelleopportunit"] = new("+ Nouvelle opportunité", "+ New opportunity"),
        ["S.Nouvelletche"] = new("+ Nouvelle tâche", "+ New task"),
        ["S.Numro"] = new("Numéro", "Number"),
        ["S.Numroclientourfrence"] = new("Numéro, client ou référence", "Number, client or reference"),
        ["S.Objet"] = new("Objet", "Subject"),
        ["S.Opportunit"] = new("Opportunité", "Opportunity"),
        ["S.Opportunits"] = new("Opportunités", "Opportunities"),
        ["S.Opportunitsencours"] = new("Opportunités en cours", "Open opportunities"),
        ["S.Opportunitsgagnesetabonn"] = new("Opportunités gagnées et abonnements du client", "Won opportunities and client subscriptions"),
        ["S.Optimisation"] = new("Optimisation", "Optimisation"),
        ["S.Ouvreunefacturedexempler"] = new("Ouvre une facture d'exemple, remplie avec vos informations", "Opens a sample invoice, filled with your details"),
        ["S.Ouvrir"] = new("Ouvrir", "Open"),
        ["S.OuvrirSignatureamplicenc"] = new("Ouvrir Signature & licences →", "Open Signature & licences →"),
        ["S.Ouvrirledossierdessauveg"] = new("Ouvrir le dossier des sauvegardes", "Open the backups folder"),
        ["S.Ouvrirlepipeline"] = new("Ouvrir le pipeline →", "Open the pipeline →"),
        ["S.PNGJPGouSVGIlestintgraud"] = new("PNG, JPG ou SVG. Il est intégré au document, pas seulement référencé.", "PNG, JPG or SVG. It is embedded in the document, not just referenced."),
        ["S.Paramtres"] = new("Paramètres", "Settings"),
        ["S.Parcourir"] = new("Parcourir…", "Browse…"),
        ["S.Parpage"] = new("Par page :", "Per page:"),
        ["S.Partape"] = new("Par étape", "By stage"),
        ["S.Partenairejaireuunkitdac"] = new("Partenaire — j'ai reçu un kit d'activation", "Partner — I received an activation kit"),
        ["S.Paruncanaldiffrentdufich"] = new("Par un canal différent du fichier.", "Through a different channel than the file."),
        ["S.Payele"] = new("Payée le", "Paid on"),
        ["S.Pays"] = new("Pays", "Country"),
        ["S.Phrasedepassedelaracine"] = new("Phrase de passe de la racine *", "Root passphrase *"),
        ["S.Phrasedepassedelaracinep"] = new("Phrase de passe de la racine (pour signer) *", "Root passphrase (to sign) *"),
        ["S.Phrasedepassedesignature"] = new("Phrase de passe de signature *", "Signing passphrase *"),
        ["S.Pipelinecommercial"] = new("Pipeline commercial", "Sales pipeline"),
        ["S.Pipelineencours"] = new("Pipeline en cours", "Current pipeline"),
        ["S.Plafonddepostes"] = new("Plafond de postes", "Seat cap"),
        ["S.Pnalitsderetard"] = new("Pénalités de retard", "Late-payment penalties"),
        ["S.Postes"] = new("Postes", "Seats"),
        ["S.Postesenv"] = new("Postes / env.", "Seats / env."),
        ["S.Prcdent"] = new("◀ Précédent", "◀ Previous"),
        ["S.Prfixedenumro"] = new("Préfixe de numéro", "Number prefix"),
        ["S.Priorit"] = new("Priorité", "Priority"),
        ["S.Prix"] = new("Prix (€)", "Price (€)"),
        ["S.Prixunitaire"] = new("Prix unitaire", "Unit price"),
        ["S.Prob"] = new("Prob.", "Prob."),
        ["S.Probabilit"] = new("Probabilité (%)", "Probability (%)"),
        ["S.Prochainefacture"] = new("Prochaine facture", "Next invoice"),
        ["S.Prochainnumro"] = new("Prochain numéro", "Next number"),
        ["S.Produit"] = new("Produit", "Product"),
        ["S.Produitcouvert"] = new("Produit couvert *", "Covered product *"),
        ["S.Produits"] = new("Produits", "Products"),
        ["S.Produitscouvertssparspar"] = new("Produits couverts (séparés par des virgules) *", "Covered products (comma-separated) *"),
        ["S.Purgerlhistoriqueancien"] = new("Purger l'historique ancien", "Purge old history"),
        ["S.Qt"] = new("Qté", "Qty"),
        ["S.RCSgreffe"] = new("RCS / greffe", "Registry / court"),
        ["S.Raisonsociale"] = new("Raison sociale *", "Legal name *"),
        ["S.Recherche"] = new("Recherche", "Search"),
        ["S.Relancer"] = new("✉ Relancer", "✉ Send reminder"),
        ["S.Renouvelerlecertificat"] = new("Renouveler le certificat", "Renew the certificate"),
        ["S.Renouvellementautomatiqu"] = new("Renouvellement automatique", "Automatic renewal"),
        ["S.Renouvellementcollezlefi"] = new("Renouvellement : collez le fichier .cert reçu de l'éditeur pour prolonger votre certificat.", "Renewal: paste the .cert file received from the publisher to extend your certificate."),
        ["S.Renouvellements30j"] = new("Renouvellements ≤ 30 j", "Renewals ≤ 30 d"),
        ["S.Renouvellementsvenir30j"] = new("Renouvellements à venir (30 j)", "Upcoming renewals (30 d)"),
        ["S.Reprendre"] = new("Reprendre :", "Reuse:"),
        ["S.Reprendreleprixcatalogue"] = new("Reprendre le prix catalogue du produit", "Use the product's catalogue price"),
        ["S.Restaurerlaslection"] = new("Restaurer la sélection", "Restore the selection"),
        ["S.Restaurerunesauvegarde"] = new("Restaurer une sauvegarde", "Restore a backup"),
        ["S.Retiredelalistecourantet"] = new("Retirée de la liste courante, toujours consultable dans les archives", "Removed from the current list, still viewable in the archives"),
        ["S.Retirer"] = new("🗑 Retirer", "🗑 Remove"),
        ["S.Retour"] = new("← Retour", "← Back"),
        ["S.Rfrence"] = new("Référence", "Reference"),
        ["S.Rienrenouvelersous30jour"] = new("Rien à renouveler sous 30 jours.", "Nothing to renew within 30 days."),
        ["S.Rinitialiser"] = new("Réinitialiser", "Reset"),
        ["S.Rledeceposte"] = new("Rôle de ce poste", "Role of this machine"),
        ["S.Rvoquerlalicence"] = new("Révoquer la licence", "Revoke the licence"),
        ["S.SIRENLEInumrodentreprise"] = new("SIREN, LEI, numéro d'entreprise…", "Registration, LEI, company number…"),
        ["S.SIRENidentifiantregistre"] = new("SIREN / identifiant registre", "Registration / registry ID"),
        ["S.SRLSASASUindpendant"] = new("SRL, SA, SASU, indépendant…", "Ltd, PLC, sole trader…"),
        ["S.SaisielibreLalisterepren"] = new("Saisie libre. La liste reprend les codes déjà utilisés, pour garder la même convention. Ex : ENTRA-AUDIT, EG-AUD-M", "Free text. The list shows codes already used, to keep the same convention. e.g. ENTRA-AUDIT, EG-AUD-M"),
        ["S.SalesGUARD"] = new("CrmGUARD", "CrmGUARD"),
        ["S.DevelopedBy"] = new("Développé par : MARTIN Paul", "Developed by: MARTIN Paul"),
        ["S.Sauvegarde"] = new("Sauvegarde", "Backup"),
        ["S.Sauvegardeautomatique"] = new("Sauvegarde automatique", "Automatic backup"),
        ["S.Sauvegardesexistantes"] = new("Sauvegardes existantes", "Existing backups"),
        ["S.Secteur"] = new("Secteur", "Sector"),
        ["S.Secteurdactivit"] = new("Secteur d'activité", "Industry"),
        ["S.Signatureamplicences"] = new("Signature & licences", "Signature & licences"),
        ["S.Siteweb"] = new("Site web", "Website"),
        ["S.Source"] = new("Source", "Source"),
        ["S.Statut"] = new("Statut", "Status"),
        ["S.Statutetrglement"] = new("Statut et règlement", "Status and payment"),
        ["S.Suivant"] = new("Suivant ▶", "Next ▶"),
        ["S.Supprimelesentresdhistor"] = new("Supprime les entrées d'historique de plus de 90 jours.", "Deletes history entries older than 90 days."),
        ["S.Supprimer"] = new("Supprimer", "Delete"),
        ["S.Supprimerleclient"] = new("Supprimer le client", "Delete the client"),
        ["S.Supprimerlecontact"] = new("Supprimer le contact", "Delete the contact"),
        ["S.Supprimerletypeslectionn"] = new("Supprimer le type sélectionné", "Delete the selected type"),
        ["S.Tableaudebord"] = new("Tableau de bord", "Dashboard"),
        ["S.Tags"] = new("Tags", "Tags"),
        ["S.Tagssparspardesvirgules"] = new("Tags (séparés par des virgules)", "Tags (comma-separated)"),
        ["S.Taille"] = new("Taille", "Size"),
        ["S.Tailleeffectif"] = new("Taille (effectif)", "Size (headcount)"),
        ["S.Tapezlespremireslettresp"] = new("Tapez les premières lettres pour filtrer (249 pays)", "Type the first letters to filter (249 countries)"),
        ["S.TauxdeTVA"] = new("Taux de TVA (%)", "VAT rate (%)"),
        ["S.Tche"] = new("Tâche", "Task"),
        ["S.Tches"] = new("Tâches", "Tasks"),
        ["S.Tchesenretard"] = new("Tâches en retard", "Overdue tasks"),
        ["S.Termin"] = new("← Terminé", "← Done"),
        ["S.Termine"] = new("Terminée", "Completed"),
        ["S.Titre"] = new("Titre", "Title"),
        ["S.Titre2"] = new("Titre *", "Title *"),
        ["S.Titulaire"] = new("Titulaire *", "Holder *"),
        ["S.Titulaire2"] = new("Titulaire", "Holder"),
        ["S.Tlphone"] = new("Téléphone", "Phone"),
        ["S.TotalTTC"] = new("Total TTC", "Total incl. VAT"),
        ["S.Totalfactur"] = new("Total facturé", "Total invoiced"),
        ["S.Totalhorstaxes"] = new("Total hors taxes", "Total excl. VAT"),
        ["S.Totalpayer"] = new("Total à payer", "Total due"),
        ["S.Type"] = new("Type", "Type"),
        ["S.Validit"] = new("Validité", "Validity"),
        ["S.Ville"] = new("Ville", "City"),
        ["S.Voirtouteslesfactures"] = new("Voir toutes les factures", "View all invoices"),
        ["S.VosoffresGUARDauditsponc"] = new("Vos offres GUARD : audits ponctuels, licences, abonnements", "Your GUARD offerings: one-off audits, licences, subscriptions"),
        ["S.Vrifiequelefichiernestpa"] = new("Vérifie que le fichier n'est pas corrompu, et compacte l'espace inutilisé.", "Checks the file is not corrupted, and compacts unused space."),
        ["S.Vrifier"] = new("Vérifier", "Verify"),
        ["S.Vrifierlintgrit"] = new("Vérifier l'intégrité", "Check integrity"),
        ["S.Vrifierunfichierdelicenc"] = new("Vérifier un fichier de licence", "Verify a licence file"),
        ["S.abonnementstraiter"] = new("abonnements à traiter", "subscriptions to process"),
        ["S.cetteanne"] = new("cette année", "this year"),
        ["S.chance"] = new("Échéance", "Due date"),
        ["S.chanceducertificat"] = new("Échéance du certificat", "Certificate expiry"),
        ["S.chaquedmarragedelapplica"] = new("À chaque démarrage de l'application", "Every time the application starts"),
        ["S.choisiruneseulefoisCecho"] = new("À choisir une seule fois. Ce choix est définitif : il détermine ce que ce poste peut faire, et il est verrouillé ensuite.", "To be chosen only once. This choice is final: it determines what this machine can do, and is then locked."),
        ["S.diteurjedtienslaclracine"] = new("Éditeur — je détiens la clé racine", "Publisher — I hold the root key"),
        ["S.diteurlaphrasedelaracine"] = new("Éditeur : la phrase de la racine. Partenaire/Autonome : celle du kit.", "Publisher: the root passphrase. Partner/Standalone: the kit's."),
        ["S.metteur"] = new("Émetteur", "Issuer"),
        ["S.mettre"] = new("Émettre", "Issue"),
        ["S.mettreetenregistrer"] = new("Émettre et enregistrer", "Issue and save"),
        ["S.mettreunelicence"] = new("+ Émettre une licence", "+ Issue a licence"),
        ["S.misele"] = new("Émise le", "Issued on"),
        ["S.propos"] = new("À propos", "About"),
        ["S.remettreauclientIlsecoll"] = new("À remettre au client. Il se colle dans un champ ou se dépose en fichier .lic.", "To give to the client. It pastes into a field or is dropped as a .lic file."),
        ["S.tape"] = new("Étape", "Stage"),
        ["S.tat"] = new("État", "State"),
        ["S.tatdelabase"] = new("État de la base", "Database status"),
        ["S.transmettreaubnficiairei"] = new("À transmettre au bénéficiaire : il l'importe depuis Paramètres ▸ Signature. Rien ne remonte.", "To send to the recipient: they import it from Settings ▸ Signature. Nothing comes back."),
        ["S.transmettrepardeuxcanaux"] = new("⚠ À transmettre par deux canaux séparés", "⚠ Send through two separate channels"),
        ["S.volutionduCAgagn12dernie"] = new("Évolution du CA gagné (12 derniers mois)", "Revenue won trend (last 12 months)"),
    };
}
