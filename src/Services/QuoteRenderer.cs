/*
 * Builds a quote as one complete HTML page and writes it to fixed temporary files for preview or
 * printing. Render fills a StringBuilder section by section: issuer header with quote metadata,
 * client block, line table, totals, notes with the validity sentence, then the legal footer. It
 * wraps that body in a page whose stylesheet joins InvoiceRenderer.Base and
 * InvoiceRenderer.EpureCss. Each label passes through a French or English switch, while issuer
 * block, footer, amounts and numbers come from InvoiceRenderer. WritePreview and WriteForPrint
 * both call Render, and the print variant only adds InvoiceRenderer.PrintScript before the closing
 * body tag.
 */
using System.Globalization;
using System.IO;
using System.Text;
using SalesGUARD.Models;

namespace SalesGUARD.Services
{
    /// <summary>
    /// Génère un devis HTML (page A4) à partir de l'émetteur et du devis, en
    /// français ou en anglais. Une seule mise en page : les quatre chartes
    /// sont réservées aux factures. Feuille de style, bloc émetteur, mentions
    /// légales, formats de montant et feuille « Épuré » sont ceux d'InvoiceRenderer.
    /// </summary>
    public static class QuoteRenderer
    {
        /// <summary>Document HTML complet du devis.</summary>
        public static string Render(Company c, Quote q, bool english)
        {
            // Chooses the French or English text for a label; both texts are given at each call
            // site, so no translation lookup is involved.
            string L(string fr, string en) => english ? en : fr;
            string E(string s) => InvoiceRenderer.E(s);
            // Every amount is formatted with the quote's own currency, so line prices and totals
            // use the same currency in one document.
            string M(decimal v) => InvoiceRenderer.Money(v, q.Currency);

            var sb = new StringBuilder();
            // The header puts the issuer block on the left and the title and metadata on the
            // right. Dates use a fixed day/month/year pattern in both languages; only the labels
            // change.
            sb.Append("<div class=\"tete\"><div>").Append(InvoiceRenderer.BlocEmetteur(c)).Append("</div>")
              .Append("<div style=\"text-align:right\"><div class=\"titre\">").Append(L("Devis", "Quote")).Append("</div>")
              .Append("<div class=\"meta\">")
              .Append("<div><span>").Append(L("Devis n°", "Quote no.")).Append("</span><b>").Append(E(q.Number)).Append("</b></div>")
              .Append("<div><span>Date</span><b>").Append(q.Date.ToString("dd/MM/yyyy")).Append("</b></div>")
              .Append("<div><span>").Append(L("Valable jusqu'au", "Valid until")).Append("</span><b>")
              .Append(q.ValidUntil.ToString("dd/MM/yyyy")).Append("</b></div>");
            // The reference row is written only when the reference is non-empty, so a quote
            // without one shows no empty row.
            if (q.Reference.Length > 0)
                sb.Append("<div><span>").Append(L("Référence", "Reference")).Append("</span><b>").Append(E(q.Reference)).Append("</b></div>");
            sb.Append("</div></div></div>");

            // Destinataire : l'adresse garde ses retours à la ligne.
            sb.Append("<div class=\"parties\"><div></div><div class=\"client\">")
              .Append("<div class=\"etiquette\">").Append(L("Adressé à", "Prepared for")).Append("</div>")
              .Append("<div class=\"raison\">").Append(E(q.ClientName)).Append("</div>");
            // The address goes through E first. Windows line breaks are then folded to \n, so each
            // typed line ends in exactly one <br> with no carriage return left beside it.
            if (q.ClientAddress.Length > 0)
                sb.Append("<div>").Append(E(q.ClientAddress).Replace("\r\n", "\n").Replace("\n", "<br>")).Append("</div>");
            if (q.ClientVat.Length > 0)
                sb.Append("<div>").Append(L("TVA ", "VAT ")).Append(E(q.ClientVat)).Append("</div>");
            sb.Append("</div></div>");

            // There are four columns; the three numeric ones carry the num class on both the
            // header and the cells.
            sb.Append("<table class=\"lignes\"><thead><tr>")
              .Append("<th class=\"desc\">").Append(L("Désignation", "Description")).Append("</th>")
              .Append("<th class=\"num\">").Append(L("Qté", "Qty")).Append("</th>")
              .Append("<th class=\"num\">").Append(L("Prix unitaire", "Unit price")).Append("</th>")
              .Append("<th class=\"num\">").Append(L("Montant", "Amount")).Append("</th>")
              .Append("</tr></thead><tbody>");
            // Rows follow the order of Lines. An empty list still produces the header row and an
            // empty body.
            foreach (var line in q.Lines)
            {
                sb.Append("<tr><td class=\"desc\">").Append(E(line.Label)).Append("</td>")
                  .Append("<td class=\"num\">").Append(InvoiceRenderer.Nombre(line.Quantity)).Append("</td>")
                  .Append("<td class=\"num\">").Append(M(line.UnitPrice)).Append("</td>")
                  .Append("<td class=\"num\">").Append(M(line.Total)).Append("</td></tr>");
            }
            sb.Append("</tbody></table>");

            // SubTotal, VatAmount and Total are read from the quote as they are and nothing is
            // recomputed here, so the page shows the same figures as the model.
            sb.Append("<table class=\"totaux\">")
              .Append("<tr><td>").Append(L("Total hors taxes", "Total excl. VAT")).Append("</td><td class=\"num\">")
              .Append(M(q.SubTotal)).Append("</td></tr>")
              .Append("<tr><td>").Append(L("TVA ", "VAT ")).Append(InvoiceRenderer.Nombre(q.VatRate)).Append(" %</td><td class=\"num\">")
              .Append(M(q.VatAmount)).Append("</td></tr>")
              .Append("<tr class=\"ttc\"><td>").Append(L("Total TTC", "Total incl. VAT")).Append("</td><td class=\"num\">")
              .Append(M(q.Total)).Append("</td></tr></table>");

            sb.Append("<div class=\"reglement\">");
            if (q.Notes.Length > 0)
                sb.Append("<p>").Append(E(q.Notes).Replace("\n", "<br>")).Append("</p>");
            // The validity date is repeated in long form with a fixed culture. en-GB with d MMMM
            // yyyy drops the leading zero of the day, fr-FR with dd MMMM yyyy keeps it, and each
            // spells the month in its own language.
            sb.Append("<p class=\"petit\">")
              .Append(L("Ce devis est valable jusqu'au ", "This quote is valid until "))
              .Append(q.ValidUntil.ToString(english ? "d MMMM yyyy" : "dd MMMM yyyy",
                      new CultureInfo(english ? "en-GB" : "fr-FR")))
              .Append(".</p></div>");
            sb.Append(InvoiceRenderer.PiedLegal(c));

            // Doubled braces are literal CSS braces inside the interpolated string. The body font
            // rule comes first, so an equally specific body font rule in Base or EpureCss, which
            // come later, takes precedence.
            return $@"<!DOCTYPE html><html lang=""{L("fr", "en")}""><head><meta charset=""utf-8""><title>{L("Devis", "Quote")} {E(q.Number)}</title><style>body{{font-family:Helvetica,Arial,sans-serif}}{InvoiceRenderer.Base}{InvoiceRenderer.EpureCss}</style></head><body><div class=""page"">{sb}</div></body></html>";
        }

        /// <summary>Écrit un aperçu dans le dossier temporaire et retourne son chemin.</summary>
        public static string WritePreview(Company c, Quote q, bool english)
        {
            // The file name is fixed, so each preview overwrites the previous one. The print file
            // uses a different name, so the two never overwrite each other.
            string path = Path.Combine(Path.GetTempPath(), "salesguard-apercu-devis.html");
            // UTF8Encoding(true) writes a byte order mark, which together with the meta charset
            // keeps accented text readable when the file is opened directly.
            File.WriteAllText(path, Render(c, q, english), new UTF8Encoding(true));
            return path;
        }

        /// <summary>Variante prête à imprimer : window.print() au chargement.</summary>
        public static string WriteForPrint(Company c, Quote q, bool english)
        {
            string path = Path.Combine(Path.GetTempPath(), "salesguard-devis-pdf.html");
            // The print script is spliced in with a text replacement on the closing body tag, so
            // preview and print share the same Render output.
            File.WriteAllText(path, Render(c, q, english).Replace("</body>", InvoiceRenderer.PrintScript + "</body>"),
                              new UTF8Encoding(true));
            return path;
        }
    }
}
