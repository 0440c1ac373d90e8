using System;
using System.Text.RegularExpressions;

namespace TELTATRO.Agents.Core.MultiTenancy;

// Validation for the Code field. It has to be a plain identifier.
public static class ApplicationCode
{
    /// <summary>
    /// Lowercase letters, digits and underscores only. Examples: "hr_app" matches, while "HR-App"
    /// and an empty string do not.
    /// </summary>
    public const string Pattern = @"^[a-z0-9_]+\z";
    static readonly Regex _re = new Regex(Pattern, RegexOptions.Compiled);
    /// <summary>
    /// Returns false for null or empty before running the regex, so no exception can come from the
    /// match itself.
    /// </summary>
    public static bool IsValid(string code) => !string.IsNullOrEmpty(code) && _re.IsMatch(code);
    public static string Validate(string code, string paramName)
    {
        // The message echoes the rejected value, showing "<null>" when it is null, so the caller
        // can see what failed.
        if (!IsValid(code)) throw new ArgumentException($"Application code must match {Pattern} (got: '{code ?? "<null>"}')", paramName);
        return code;
    }
}
