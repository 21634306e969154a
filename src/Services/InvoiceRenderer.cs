/*
 * Turns an issuer (Company) and an Invoice into a standalone HTML page styled as an A4 invoice.
 * Render builds the shared body once with Corps, which holds the line table, totals and payment
 * terms. It then passes that body to one of four layout functions, picked by the company's
 * template code. Each layout adds its own header blocks and a layout stylesheet, and wraps
 * everything through Doc, which places Base before the layout CSS so the layout rules override it.
 * WritePreview and WriteForPrint write the result to fixed file names in the temp folder, and the
 * print copy gets an injected window.print() trigger. Sample builds a demonstration invoice from
 * the company's settings, and text fields are mostly HTML-escaped through E, while amounts go
 * through Money and Nombre with French formatting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using SalesGUARD.Models;

namespace SalesGUARD.Services
{
    /// <summary>
    /// Génère une facture HTML à partir de l'émetteur et de la facture,
    /// selon l'une des quatre chartes.
    ///
    /// Le rendu produit une page A4 propre, à enregistrer telle quelle pour le
    /// client ou à imprimer.
    /// </summary>
    public static class InvoiceRenderer
    {
        /// <summary>Feuille de style commune : page A4, zones, typographie.</summary>
        internal const string Base = @"
*{box-sizing:border-box}
body{margin:0;background:#eceff3;font-size:13px;line-height:1.5;color:#1c2430}
.page{width:210mm;min-height:297mm;margin:24px auto;padding:18mm 16mm;background:#fff;
      box-shadow:0 2px 14px rgba(0,0,0,.12)}
.logo{max-height:56px;max-width:220px;margin-bottom:10px;display:block}
.emetteur .raison,.client .raison{font-weight:700}
.client{margin:0}
.etiquette{text-transform:uppercase;letter-spacing:.08em;font-size:10px;color:#7b8794;margin-bottom:4px}
table.lignes{width:100%;border-collapse:collapse;margin:22px 0 0}
table.lignes th{text-align:left;font-size:10px;text-transform:uppercase;letter-spacing:.07em;
                color:#7b8794;padding:0 8px 7px;font-weight:600}
table.lignes th.num,table.lignes td.num{text-align:right;white-space:nowrap}
table.lignes td{padding:9px 8px;vertical-align:top}
table.lignes td.desc{width:60%}
table.totaux{margin:18px 0 0 auto;border-collapse:collapse;min-width:270px}
table.totaux td{padding:6px 8px}
table.totaux td.num{text-align:right;white-space:nowrap}
table.totaux tr.ttc td{font-weight:700;font-size:15px;padding-top:10px}
.reglement{margin-top:26px}
.reglement p{margin:3px 0}
.petit{font-size:11px;color:#5b6672}
footer{margin-top:34px;padding-top:12px;font-size:10.5px;color:#7b8794;text-align:center}
@media print{body{background:#fff}.page{margin:0;box-shadow:none;width:auto;min-height:0;padding:14mm}}
";

        /// <summary>Document HTML complet selon la charte choisie pour l'émetteur.</summary>
        public static string Render(Company c, Invoice f)
        {
            // The accent colour is fixed here and only reaches the CSS of the Bandeau and Compact
            // layouts, where it colours the band, rules and total row. Épuré and Classique do not
            // take it.
            string accent = "#1F6FB2";
            // The body is built once, before the layout switch, so all four layouts show exactly
            // the same lines, totals and payment terms.
            string corps = Corps(c, f, accent);
            // Only the codes "bandeau", "classique" and "compact" get their own layout. Any other
            // code falls through to the Épuré layout.
            return InvoiceTemplate.ByCode(c.Template).Code switch
            {
                "bandeau"   => Bandeau(c, f, accent, corps),
                "classique" => Classique(c, f, corps),
                "compact"   => Compact(c, f, accent, corps),
                _           => Epure(c, f, corps),
            };
        }

        /// <summary>Écrit un aperçu dans le dossier temporaire et retourne son chemin.</summary>
        public static string WritePreview(Company c, Invoice f)
        {
            // The file name is fixed, so each preview overwrites the previous one. It differs from
            // the print file name, so a preview and a print copy can exist side by side.
            string path = Path.Combine(Path.GetTempPath(), "salesguard-apercu-facture.html");
            // UTF8Encoding(true) writes a byte-order mark, which lets a browser read the accented
            // French text as UTF-8 from the first byte.
            File.WriteAllText(path, Render(c, f), new UTF8Encoding(true));
            return path;
        }

        /// <summary>Script d'impression automatique au chargement (versions imprimables).</summary>
        internal const string PrintScript =
            "<script>window.onload=function(){setTimeout(function(){window.print();},250);};</script>";

        /// <summary>
        /// Variante prête à imprimer : appelle window.print()
        /// automatiquement au chargement.
        /// </summary>
        public static string WriteForPrint(Company c, Invoice f)
        {
            // The HTML is the same as the preview's; only the injected script differs, so every
            // layout gets the print trigger. Doc always closes with </body>, so the replace branch
            // is the one normally taken.
            string html = Render(c, f);
            // Insertion avant </body> d'un déclenchement d'impression automatique.
            html = html.Contains("</body>")
                ? html.Replace("</body>", PrintScript + "</body>")
                : html + PrintScript;

            // This is a separate fixed name from the preview's, and each print call overwrites the
            // previous print file.
            string path = Path.Combine(Path.GetTempPath(), "salesguard-facture-pdf.html");
            // Same encoding with a byte-order mark as the preview, so the printed copy shows the
            // same characters.
            File.WriteAllText(path, html, new UTF8Encoding(true));
            // Only the path is returned; nothing here opens the file, so the print dialog appears
            // only once something loads the page.
            return path;
        }

        // ------------------------------------------------------------------
        // Modèle d'exemple.
        // ------------------------------------------------------------------
        public static Invoice Sample(Company c)
        {
            // The sample takes its number, currency and VAT rate from the company so the preview
            // looks like a real invoice. A PaymentDays of zero or less falls back to a 30-day due
            // date, but Corps then omits the "(n jours)" note because it reads the company value,
            // not the sample's.
            var invoice = new Invoice
            {
                Number  = c.NextInvoiceNumber,
                Date    = DateTime.Today,
                DueDate = DateTime.Today.AddDays(c.PaymentDays > 0 ? c.PaymentDays : 30),
                Currency = c.Currency,
                VatRate  = c.VatRate,
                ClientName    = "Société Exemple SA",
                ClientAddress = "Avenue de la Toison d'Or 12<br>1050 Bruxelles<br>Belgique",
                ClientVat     = "BE 0123.456.789",
                Reference     = "Devis DV2026-018",
            };
            // The three lines cover different formats: the first two use quantity 1, and the third
            // uses quantity 2.
            invoice.Lines.Add(new InvoiceLine
            {
                Label = "EntraGUARD — audit de sécurité Entra ID (299 contrôles)",
                Quantity = 1, UnitPrice = 4500m,
            });
            invoice.Lines.Add(new InvoiceLine
            {
                Label = "AdGUARD — audit Active Directory (141 contrôles)",
                Quantity = 1, UnitPrice = 3200m,
            });
            // Quantity 2 is whole, so Nombre prints it as "2" with no decimals.
            invoice.Lines.Add(new InvoiceLine
            {
                Label = "Restitution et plan de remédiation (journée)",
                Quantity = 2, UnitPrice = 950m,
            });
            // The caller gets a populated Invoice that is ready for Render.
            return invoice;
        }

        // ------------------------------------------------------------------
        // Corps commun : tableau des lignes + totaux + règlement.
        // ------------------------------------------------------------------
        private static string Corps(Company c, Invoice f, string accent)
        {
            // The body has no header of its own, so every layout can drop it in right after its
            // header blocks.
            var sb = new StringBuilder();

            // The desc and num classes tie into Base: the designation column takes 60% of the
            // width, and numeric cells are right-aligned and set to nowrap so that amounts never
            // break across lines.
            sb.Append("<table class=\"lignes\"><thead><tr>")
              .Append("<th class=\"desc\">Désignation</th>")
              .Append("<th class=\"num\">Qté</th>")
              .Append("<th class=\"num\">Prix unitaire</th>")
              .Append("<th class=\"num\">Montant</th>")
              .Append("</tr></thead><tbody>");

            // With no lines, the table shows only its header row, and the totals table below is
            // still rendered.
            foreach (var line in f.Lines)
            {
                // Labels are escaped, quantities go through Nombre, and the unit price and line
                // total are printed in the invoice currency. The line total is read from the
                // model, not computed here.
                sb.Append("<tr><td class=\"desc\">").Append(E(line.Label)).Append("</td>")
                  .Append("<td class=\"num\">").Append(Nombre(line.Quantity)).Append("</td>")
                  .Append("<td class=\"num\">").Append(Money(line.UnitPrice, f.Currency)).Append("</td>")
                  .Append("<td class=\"num\">").Append(Money(line.Total, f.Currency)).Append("</td></tr>");
            }

            sb.Append("</tbody></table>");

            // The subtotal, VAT and grand total are all read from the invoice, so the page shows
            // whatever the model computes. The template does no arithmetic of its own.
            var vat = f.VatAmount;
            // The VAT label uses Nombre, so a rate of 21 prints "TVA 21 %" and 5.5 prints "TVA 5,5
            // %".
            sb.Append("<table class=\"totaux\">")
              .Append("<tr><td>Total hors taxes</td><td class=\"num\">")
              .Append(Money(f.SubTotal, f.Currency)).Append("</td></tr>")
              .Append("<tr><td>TVA ").Append(Nombre(f.VatRate)).Append(" %</td><td class=\"num\">")
              .Append(Money(vat, f.Currency)).Append("</td></tr>")
              .Append("<tr class=\"ttc\"><td>Total à payer</td><td class=\"num\">")
              .Append(Money(f.Total, f.Currency)).Append("</td></tr></table>");

            // Conditions de règlement.
            sb.Append("<div class=\"reglement\">");
            // The due date is written with the fr-FR culture, so the month name is in French
            // whatever the machine's culture. The "(n jours)" note appears only when PaymentDays
            // is positive.
            sb.Append("<p><strong>Règlement</strong> — à échéance du ")
              .Append(f.DueDate.ToString("dd MMMM yyyy", new CultureInfo("fr-FR")))
              .Append(c.PaymentDays > 0 ? $" ({c.PaymentDays} jours)" : "")
              .Append(".</p>");

            // The bank block appears only when an IBAN is set. A BIC or bank name without an IBAN
            // is therefore not shown. These Company strings are read through Length, so they are
            // expected to be non-null.
            if (c.Iban.Length > 0)
            {
                // The BIC and the bank name are each appended after a " · " separator, and only
                // when they are non-empty.
                sb.Append("<p>Virement — IBAN ").Append(E(c.Iban))
                  .Append(c.Bic.Length > 0 ? $" · BIC {E(c.Bic)}" : "")
                  .Append(c.Bank.Length > 0 ? $" · {E(c.Bank)}" : "")
                  .Append("</p>");
            }
            // The late-payment notice is free text that is escaped and shown in small print only
            // when it is filled in.
            if (c.LateFee.Length > 0)
                sb.Append("<p class=\"petit\">").Append(E(c.LateFee)).Append("</p>");
            // The discount notice works the same way: it is optional, escaped and set in the small
            // print class.
            if (c.Discount.Length > 0)
                sb.Append("<p class=\"petit\">").Append(E(c.Discount)).Append("</p>");
            sb.Append("</div>");

            // The returned fragment closes every element it opens, so the layouts can concatenate
            // it directly.
            return sb.ToString();
        }

        // ------------------------------------------------------------------
        // Blocs de mise en page réutilisables.
        // ------------------------------------------------------------------

        /// <summary>Identité de l'émetteur : logo, raison sociale, coordonnées.</summary>
        internal static string BlocEmetteur(Company c, bool avecLogo = true)
        {
            // The issuer block is shared by every layout, and each call site in this file uses the
            // default, which includes the logo.
            var sb = new StringBuilder();
            if (avecLogo)
            {
                // Logo returns an empty string on any problem, so a missing or unreadable logo
                // just omits the img tag rather than failing the render.
                string logo = Logo(c.LogoPath);
                if (logo.Length > 0)
                    sb.Append("<img class=\"logo\" src=\"").Append(logo).Append("\" alt=\"\">");
            }

            sb.Append("<div class=\"emetteur\">");
            // The legal form, when set, follows the name after a space inside the same bold raison
            // div.
            sb.Append("<div class=\"raison\">").Append(E(c.Name)).Append(
                c.LegalForm.Length > 0 ? " " + E(c.LegalForm) : "").Append("</div>");
            // Each contact line is optional and gets its own div. In Bandeau, this makes it pick
            // up the semi-transparent white text rule.
            if (c.Address.Length > 0)
                sb.Append("<div>").Append(E(c.Address)).Append("</div>");

            // Trim covers one part missing: a postal code of "1050" with an empty city gives
            // "1050". If both are empty, the result is "" and the line is skipped.
            string ville = (c.PostalCode + " " + c.City).Trim();
            if (ville.Length > 0)  sb.Append("<div>").Append(E(ville)).Append("</div>");
            if (c.Country.Length > 0) sb.Append("<div>").Append(E(c.Country)).Append("</div>");
            if (c.Phone.Length > 0)   sb.Append("<div>").Append(E(c.Phone)).Append("</div>");
            if (c.Email.Length > 0)   sb.Append("<div>").Append(E(c.Email)).Append("</div>");
            if (c.Website.Length > 0) sb.Append("<div>").Append(E(c.Website)).Append("</div>");
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>Bloc destinataire (« Facturé à »).</summary>
        private static string BlocClient(Invoice f)
        {
            // The client name is always written, even when empty, so the "Facturé à" block keeps
            // its structure.
            var sb = new StringBuilder("<div class=\"client\">");
            sb.Append("<div class=\"etiquette\">Facturé à</div>");
            sb.Append("<div class=\"raison\">").Append(E(f.ClientName)).Append("</div>");
            if (f.ClientAddress.Length > 0) sb.Append("<div>").Append(f.ClientAddress).Append("</div>");
            // The client VAT number is prefixed with "TVA" and escaped.
            if (f.ClientVat.Length > 0)     sb.Append("<div>TVA ").Append(E(f.ClientVat)).Append("</div>");
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>Mentions légales de bas de page.</summary>
        internal static string PiedLegal(Company c)
        {
            // The legal identifiers are collected first and escaped one by one, so the " · "
            // separator added by Join stays literal.
            var mentions = new List<string>();
            if (c.RegistryId.Length > 0) mentions.Add("N° d'entreprise " + E(c.RegistryId));
            if (c.Vat.Length > 0)        mentions.Add("TVA " + E(c.Vat));
            if (c.Rcs.Length > 0)        mentions.Add(E(c.Rcs));
            if (c.Capital.Length > 0)    mentions.Add("Capital " + E(c.Capital));

            // The footer element is always emitted, even with no content, so layouts that style
            // footer keep a consistent bottom.
            var sb = new StringBuilder("<footer>");
            if (mentions.Count > 0)
                sb.Append("<div>").Append(string.Join(" · ", mentions)).Append("</div>");
            // The free legal footer text goes on its own small-print line below the identifiers.
            if (c.LegalFooter.Length > 0)
                sb.Append("<div class=\"petit\">").Append(E(c.LegalFooter)).Append("</div>");
            sb.Append("</footer>");
            return sb.ToString();
        }

        /// <summary>Bloc « Facture n° / Date / Échéance ».</summary>
        private static string Meta(Invoice f, string classe = "meta")
        {
            // The class defaults to "meta", which matches the .meta rules every layout defines. In
            // dd/MM/yyyy, the "/" is replaced by the current culture's date separator, unlike the
            // due date in Corps, which is fixed to fr-FR.
            var sb = new StringBuilder($"<div class=\"{classe}\">");
            sb.Append("<div><span>Facture</span><b>").Append(E(f.Number)).Append("</b></div>");
            sb.Append("<div><span>Date</span><b>").Append(f.Date.ToString("dd/MM/yyyy")).Append("</b></div>");
            sb.Append("<div><span>Échéance</span><b>").Append(f.DueDate.ToString("dd/MM/yyyy")).Append("</b></div>");
            // The reference row, such as a quote number, appears only when one is set.
            if (f.Reference.Length > 0)
                sb.Append("<div><span>Référence</span><b>").Append(E(f.Reference)).Append("</b></div>");
            sb.Append("</div>");
            return sb.ToString();
        }

        // ------------------------------------------------------------------
        // Les quatre chartes.
        // ------------------------------------------------------------------

        /// <summary>
        /// Épuré : le logo à gauche, l'intitulé « Facture » à droite, sur un
        /// fond blanc. Le titre est fin et espacé, les filets sont discrets.
        /// </summary>
        private static string Epure(Company c, Invoice f, string corps) => Doc(f, EpureCss,
            "<div class=\"tete\">" +
              $"<div>{BlocEmetteur(c)}</div>" +
              $"<div style=\"text-align:right\"><div class=\"titre\">Facture</div>{Meta(f)}</div>" +
            "</div>" +
            $"<div class=\"parties\"><div></div>{BlocClient(f)}</div>" +
            corps + PiedLegal(c));

        /// <summary>Feuille de la charte Épuré, reprise par le devis.</summary>
        internal const string EpureCss = @"
.page{padding:22mm 18mm}
.tete{display:flex;justify-content:space-between;align-items:flex-start;
      padding-bottom:16px;border-bottom:1px solid #d6dce4}
.titre{font-size:30px;font-weight:300;letter-spacing:.16em;text-transform:uppercase;color:#1c2430}
.meta{margin-top:14px}
.meta div{display:flex;justify-content:space-between;gap:26px;padding:2px 0}
.meta span{color:#7b8794}
.parties{display:flex;justify-content:space-between;gap:40px;margin-top:24px}
table.lignes thead th{border-bottom:1px solid #d6dce4}
table.lignes tbody tr{border-bottom:1px solid #eef1f5}
table.totaux tr.ttc td{border-top:1px solid #1c2430}
";

        /// <summary>
        /// Bandeau : la raison sociale et l'intitulé « FACTURE » occupent une
        /// bande pleine couleur sur toute la largeur.
        /// </summary>
        private static string Bandeau(Company c, Invoice f, string accent, string corps) => Doc(f, $@"
.page{{padding:0 0 18mm}}
.bandeau{{background:{accent};color:#fff;padding:16mm 16mm 12mm;
         display:flex;justify-content:space-between;align-items:flex-start}}
.bandeau .emetteur div{{color:rgba(255,255,255,.86)}}
.bandeau .emetteur .raison{{color:#fff;font-size:17px}}
.bandeau .logo{{filter:brightness(0) invert(1)}}
.titre{{font-size:34px;font-weight:700;letter-spacing:.04em;text-align:right}}
.numero{{text-align:right;margin-top:6px;font-size:14px;color:rgba(255,255,255,.9)}}
.contenu{{padding:0 16mm}}
.parties{{display:flex;justify-content:space-between;gap:40px;margin-top:22px}}
.meta div{{display:flex;justify-content:space-between;gap:22px;padding:2px 0}}
.meta span{{color:#7b8794}}
table.lignes thead tr{{background:#f3f6fa}}
table.lignes th{{padding:9px 8px;color:#41505f}}
table.lignes tbody tr:nth-child(even){{background:#fafbfd}}
table.totaux tr.ttc td{{color:{accent};border-top:2px solid {accent}}}
",
            $"<div class=\"bandeau\">" +
              $"<div>{BlocEmetteur(c)}</div>" +
              $"<div><div class=\"titre\">FACTURE</div><div class=\"numero\">{E(f.Number)}</div></div>" +
            "</div>" +
            "<div class=\"contenu\">" +
              $"<div class=\"parties\">{BlocClient(f)}{Meta(f)}</div>" +
              corps + PiedLegal(c) +
            "</div>");

        /// <summary>
        /// Classique : en-tête et titre centrés, en serifs. Filets simples,
        /// quadrillage des lignes et bordure d'ensemble.
        /// </summary>
        private static string Classique(Company c, Invoice f, string corps) => Doc(f, @"
body{font-family:Georgia,'Times New Roman',serif}
.page{padding:20mm 18mm}
.tete{text-align:center;border-bottom:2px solid #1c2430;padding-bottom:14px}
.tete .raison{font-size:20px;letter-spacing:.04em}
.titre{font-size:24px;letter-spacing:.24em;text-transform:uppercase;margin:22px 0 4px;text-align:center}
.soustitre{text-align:center;color:#5b6672;font-size:12px;margin-bottom:20px}
.parties{display:flex;justify-content:space-between;gap:40px}
.meta div{display:flex;justify-content:space-between;gap:22px;padding:2px 0}
.meta span{color:#5b6672;font-style:italic}
table.lignes{border:1px solid #1c2430}
table.lignes thead th{background:#f2f0eb;border-bottom:1px solid #1c2430;font-family:Helvetica,Arial,sans-serif}
table.lignes td{border-bottom:1px solid #ded9d0}
table.totaux td{border-bottom:1px solid #ded9d0}
table.totaux tr.ttc td{border-top:2px solid #1c2430;border-bottom:none}
footer{border-top:1px solid #ded9d0}
",
            "<div class=\"tete\">" + BlocEmetteur(c) + "</div>" +
            "<div class=\"titre\">Facture</div>" +
            $"<div class=\"soustitre\">n° {E(f.Number)} — {f.Date:dd/MM/yyyy}</div>" +
            $"<div class=\"parties\">{BlocClient(f)}{Meta(f)}</div>" +
            corps + PiedLegal(c));

        /// <summary>
        /// Compact : typographie un peu plus petite, marges réduites et filet
        /// de couleur à gauche de l'en-tête.
        /// </summary>
        private static string Compact(Company c, Invoice f, string accent, string corps) => Doc(f, $@"
body{{font-size:12px}}
.page{{padding:16mm 14mm}}
.tete{{display:grid;grid-template-columns:1fr 1fr;gap:30px;border-left:4px solid {accent};
      padding-left:14px}}
.titre{{font-size:22px;font-weight:700;text-transform:uppercase;letter-spacing:.1em;color:{accent}}}
.meta{{margin-top:8px}}
.meta div{{display:flex;justify-content:space-between;gap:18px;padding:1px 0}}
.meta span{{color:#7b8794}}
.parties{{display:flex;justify-content:space-between;gap:30px;margin-top:18px;
         background:#f6f8fb;padding:12px 14px}}
table.lignes{{margin-top:16px}}
table.lignes thead th{{border-bottom:2px solid {accent}}}
table.lignes td{{padding:6px 8px;border-bottom:1px solid #eef1f5}}
table.totaux tr.ttc td{{background:{accent};color:#fff}}
",
            $"<div class=\"tete\"><div>{BlocEmetteur(c)}</div>" +
              $"<div><div class=\"titre\">Facture</div>{Meta(f)}</div></div>" +
            $"<div class=\"parties\">{BlocClient(f)}</div>" +
            corps + PiedLegal(c));

        /// <summary>Document HTML complet : squelette commun + feuille propre à la charte.</summary>
        private static string Doc(Invoice f, string css, string html) =>
$@"<!DOCTYPE html><html lang=""fr""><head><meta charset=""utf-8""><title>Facture {E(f.Number)}</title><style>body{{font-family:Helvetica,Arial,sans-serif}}{Base}{css}</style></head><body><div class=""page"">{html}</div></body></html>";

        // ------------------------------------------------------------------
        // Utilitaires.
        // ------------------------------------------------------------------
        /// <summary>Logo de l'émetteur, intégré en base64 pour rester autonome.</summary>
        private static string Logo(string chemin)
        {
            // Any file-system error is swallowed, so the logo can never stop an invoice from
            // rendering.
            try
            {
                if (string.IsNullOrWhiteSpace(chemin) || !File.Exists(chemin)) return "";
                // The extension is lowercased, so ".PNG" and ".png" both match. Any other
                // extension, such as ".bmp", maps to an empty MIME type and yields no logo.
                string mime = Path.GetExtension(chemin).ToLowerInvariant() switch
                {
                    ".png"             => "image/png",
                    ".jpg" or ".jpeg"  => "image/jpeg",
                    ".gif"             => "image/gif",
                    ".svg"             => "image/svg+xml",
                    _                  => "",
                };
                // Without a known MIME type, no data URI is built, and the caller then skips the
                // img tag.
                if (mime.Length == 0) return "";
                // Embedding the bytes as a base64 data URI makes the temp HTML file show the logo
                // without pointing back to the original path. The whole file is read into memory,
                // and base64 makes it about a third larger.
                return $"data:{mime};base64," + Convert.ToBase64String(File.ReadAllBytes(chemin));
            }
            catch { return ""; }
        }

        /// <summary>« 1 234,50 € » à la française.</summary>
        internal static string Money(decimal montant, string devise)
        {
            // Known currency codes map to their symbols, and any other code is printed as given,
            // for example "SEK".
            string symbole = devise switch
            {
                "EUR" => "€",
                "USD" => "$",
                "GBP" => "£",
                "CHF" => "CHF",
                _     => devise,
            };
            // N2 always gives two decimals with fr-FR separators (a comma for decimals and the
            // culture's space for thousands), with the symbol after a space. For example, 4500m
            // prints as "4 500,00 €".
            return montant.ToString("N2", new CultureInfo("fr-FR")) + " " + symbole;
        }

        /// <summary>Quantité : sans décimale quand elle est entière.</summary>
        internal static string Nombre(double v) =>
            v == Math.Floor(v)
                ? ((long)v).ToString(CultureInfo.InvariantCulture)
                : v.ToString("0.##", new CultureInfo("fr-FR"));

        /// <summary>Échappement HTML.</summary>
        internal static string E(string s) =>
            (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
    }
}
