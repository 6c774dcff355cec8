/*
 * Validates the fields of a team form. Each check returns a localized error message, or null when
 * the value is valid. Validate runs name, tag and contact in that order and returns the first
 * error it finds.
 */
using System.Globalization;
using OpenSteam.Localization;

namespace OpenSteam.Services;

internal static class TeamFormValidator
{
    public static string? Validate(string name, string tag, string contact)
    {
        return
            ValidateName(name)
            ?? ValidateTag(tag)
            ?? ValidateContact(contact);
    }

    public static string? ValidateName(string name)
    {
        // A null name counts as empty, and trimming makes an all-space name fail too.
        var trimmed = name?.Trim() ?? "";
        if (trimmed.Length == 0)
        {
            return Loc.T("Team_Error_NameRequired");
        }

        var hanCount = 0;
        var latinCount = 0;
        // Each character must be Han, an ASCII letter or an ASCII digit; digits are allowed but
        // not counted, so "Ab12" counts 2 Latin letters, while "A-B" fails at '-'.
        foreach (var ch in trimmed)
        {
            if (IsHan(ch))
            {
                hanCount++;
            }
            else if (char.IsAsciiLetter(ch))
            {
                latinCount++;
            }
            else if (!char.IsAsciiDigit(ch))
            {
                return Loc.T("Team_Error_NameCharset");
            }
        }

        // The limits apply separately after the charset check: 4 Han characters pass and 5 fail,
        // while 8 Latin letters pass and 9 fail.
        if (hanCount > 4)
        {
            return Loc.T("Team_Error_NameCjk");
        }

        if (latinCount > 8)
        {
            return Loc.T("Team_Error_NameLatin");
        }

        return null;
    }

    public static string? ValidateTag(string tag)
    {
        var trimmed = tag?.Trim() ?? "";
        if (trimmed.Length == 0)
        {
            return Loc.T("Team_Error_TagRequired");
        }

        // Any characters are accepted; only the trimmed length matters, so "ABCDE" passes and
        // "ABCDEF" fails.
        return trimmed.Length <= 5 ? null : Loc.T("Team_Error_TagLength");
    }

    public static string? ValidateContact(string contact)
    {
        return string.IsNullOrWhiteSpace(contact) ? Loc.T("Team_Error_ContactRequired") : null;
    }

    private static bool IsHan(char ch)
    {
        // Any character in Unicode category OtherLetter counts, so kana also counts toward the
        // limit of 4; the range check adds characters in the CJK Unified Ideographs block that
        // fall outside that category.
        var category = CharUnicodeInfo.GetUnicodeCategory(ch);
        if (category == UnicodeCategory.OtherLetter)
        {
            return true;
        }

        return ch >= '\u4E00' && ch <= '\u9FFF';
    }
}
