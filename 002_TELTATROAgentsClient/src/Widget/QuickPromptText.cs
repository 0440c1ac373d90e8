namespace TELTATRO.Agents.Client.Widget;

/// <summary>
/// Shapes quick-prompt chip labels for the home screen. A label longer than
/// <see cref="MaxLength"/> characters is cut at a word boundary and given an
/// ellipsis.
/// </summary>
public static class QuickPromptText
{
    /// <summary>Labels longer than this (in characters) are shortened.</summary>
    public const int MaxLength = 70;

    /// <summary>The home screen shows at most this many quick prompts.</summary>
    public const int MaxChips = 3;

    // A space earlier than this is too far from the cut to make a tidy label.
    private const int EarliestWordBreak = 50;

    /// <summary>
    /// Returns the label unchanged when it fits; otherwise cuts at the last space
    /// within the first <see cref="MaxLength"/> characters when it leaves at least
    /// <see cref="EarliestWordBreak"/> − 1 characters (else at <see cref="MaxLength"/> − 1),
    /// trims trailing whitespace, and adds a single-character ellipsis.
    /// </summary>
    public static string Shorten(string prompt)
    {
        // A null prompt throws here. A label of exactly 70 characters is returned unchanged.
        if (prompt.Length <= MaxLength)
            return prompt;

        // The search runs backward from index 69, so a space at index 69 still counts. The result
        // is -1 when there is no space.
        var space = prompt.LastIndexOf(' ', MaxLength - 1);
        // Example: a space at index 60 gives a 60-character cut. A space at index 30, or none,
        // cuts at 69 characters mid-word. With the ellipsis, the result is at most 70 characters.
        var cut = space >= EarliestWordBreak - 1 ? space : MaxLength - 1;
        return prompt[..cut].TrimEnd() + "…";
    }
}
