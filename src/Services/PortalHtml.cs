/*
 * Turns portal article HTML into a plain-text preview and into a complete styled page for an
 * embedded viewer, and maps news category codes to localized labels. ToPlainText strips markup
 * through a fixed chain of regex replacements. WrapArticleDocument first sends the body through
 * RewriteMediaUrls, which makes relative image sources absolute under the API base, and then wraps
 * it in a page with inline styles.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace OpenSteam.Services;

internal static partial class PortalHtml
{
    /// <summary>
    /// Codes match case-sensitively. "reward" shares the prize label, a blank or null code falls
    /// back to the news label, and any other unknown code is shown as it arrived.
    /// </summary>
    public static string CategoryLabel(string? code) =>
        code switch
        {
            "notice" => Localization.Loc.T("News_Category_Notice"),
            "schedule" => Localization.Loc.T("News_Category_Schedule"),
            "penalty" => Localization.Loc.T("News_Category_Penalty"),
            "prize" => Localization.Loc.T("News_Category_Prize"),
            "offline" => Localization.Loc.T("News_Category_Offline"),
            "news" => Localization.Loc.T("News_Category_News"),
            "reward" => Localization.Loc.T("News_Category_Prize"),
            _ => string.IsNullOrWhiteSpace(code) ? Localization.Loc.T("News_Category_News") : code
        };

    public static string ToPlainText(string? html)
    {
        if (string.IsNullOrWhiteSpace(html))
        {
            return "";
        }

        // Line breaks and list items become newlines, and closing paragraphs become blank lines,
        // before the catch-all tag strip runs; otherwise that strip would turn them into plain
        // spaces.
        var text = BrRegex().Replace(html, "\n");
        text = LiRegex().Replace(text, "\n");
        text = CloseLiRegex().Replace(text, "");
        text = ClosePRegex().Replace(text, "\n\n");
        text = TagRegex().Replace(text, " ");
        // Entities are decoded only after tags are stripped, so an encoded &lt;b&gt; in the text
        // survives as a literal "<b>" instead of being removed as a tag.
        text = WebUtility.HtmlDecode(text);
        // Only spaces and tabs collapse here, so the newlines made above are kept.
        text = SpacesRegex().Replace(text, " ");
        // A run of three or more newlines, with any whitespace between them, becomes exactly one
        // blank line; for example, "\n \n\n" turns into "\n\n".
        text = MultiNewlineRegex().Replace(text, "\n\n");
        return text.Trim();
    }

    /// <summary>
    /// The body is inserted without encoding. Only the localized empty-content placeholder is
    /// HTML-encoded, and it is used when the rewritten body is null, empty or whitespace.
    /// </summary>
    public static string WrapArticleDocument(string? html, string apiBaseUrl)
    {
        var body = RewriteMediaUrls(html ?? "", apiBaseUrl);
        if (string.IsNullOrWhiteSpace(body))
        {
            body = "<p>" + WebUtility.HtmlEncode(Localization.Loc.T("News_Content_Empty")) + "</p>";
        }

        var sb = new System.Text.StringBuilder();
        sb.Append(
            "<!DOCTYPE html>\r\n" +
            "<html><head><meta charset=\"utf-8\" />\r\n" +
            "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\" />\r\n" +
            "<style>\r\n" +
            "  html, body { margin: 0; padding: 0; background: #121822; color: rgba(255,255,255,0.86); overflow: hidden; }\r\n" +
            "  body { font-family: \"Segoe UI\", \"Microsoft YaHei UI\", sans-serif; font-size: 15px; line-height: 1.75; }\r\n" +
            "  h1,h2,h3,h4 { color: #fff; line-height: 1.35; margin: 1.1em 0 0.55em; }\r\n" +
            "  p { margin: 0 0 0.9em; }\r\n" +
            "  a { color: #4da3ff; }\r\n" +
            "  img { max-width: 100%; height: auto; border-radius: 10px; display: block; margin: 12px 0; }\r\n" +
            "  ul, ol { padding-left: 1.35em; margin: 0 0 0.9em; }\r\n" +
            "  blockquote { margin: 0 0 0.9em; padding: 8px 12px; border-left: 3px solid rgba(77,163,255,0.7); background: rgba(255,255,255,0.04); }\r\n" +
            "  table { width: 100%; border-collapse: collapse; margin: 0 0 0.9em; }\r\n" +
            "  th, td { border: 1px solid rgba(255,255,255,0.12); padding: 8px; text-align: left; }\r\n" +
            "  code, pre { font-family: Consolas, monospace; background: rgba(0,0,0,0.28); }\r\n" +
            "  pre { padding: 10px; border-radius: 8px; overflow-x: auto; }\r\n" +
            "</style></head><body>");
        sb.Append(body);
        sb.Append("</body></html>");
        return sb.ToString();
    }

    /// <summary>
    /// Only double-quoted src attributes are rewritten. Values starting with http, data: or // stay
    /// as they are, and any other value is joined to the base with exactly one slash: a base ending
    /// in "/" plus src="img/a.png" gives the base without its slash followed by "/img/a.png". A
    /// rewritten attribute is emitted as plain src="..." with no spaces around the equals sign.
    /// </summary>
    private static string RewriteMediaUrls(string html, string apiBaseUrl)
    {
        if (string.IsNullOrWhiteSpace(html))
        {
            return "";
        }

        var baseUrl = apiBaseUrl.TrimEnd('/');
        return SrcAttrRegex().Replace(html, match =>
        {
            var url = match.Groups[1].Value;
            if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ||
                url.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ||
                url.StartsWith("//", StringComparison.Ordinal))
            {
                return match.Value;
            }

            var resolved = baseUrl + (url.StartsWith('/') ? url : "/" + url);
            return "src=\"" + resolved + "\"";
        });
    }

    [GeneratedRegex(@"<li[^>]*>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex LiRegex();

    [GeneratedRegex(@"</li\s*>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex CloseLiRegex();

    [GeneratedRegex(@"<br\s*/?>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex BrRegex();

    [GeneratedRegex(@"</p\s*>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ClosePRegex();

    [GeneratedRegex(@"<[^>]+>", RegexOptions.CultureInvariant)]
    private static partial Regex TagRegex();

    [GeneratedRegex(@"[ \t]+", RegexOptions.CultureInvariant)]
    private static partial Regex SpacesRegex();

    [GeneratedRegex(@"(\n\s*){3,}", RegexOptions.CultureInvariant)]
    private static partial Regex MultiNewlineRegex();

    [GeneratedRegex("src\\s*=\\s*\"([^\"]+)\"", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex SrcAttrRegex();
}
