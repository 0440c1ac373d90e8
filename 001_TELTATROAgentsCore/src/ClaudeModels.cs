namespace TELTATRO.Agents.Core;

/// <summary>
/// The picker's single source of truth:
/// the live assistant defaults through PickerLineup, and chatmodel.v13
/// seeds rows from the same array - so rolling the lineup to the next
/// generation is an edit here plus a pack version bump, nothing else.
/// </summary>
public static class ClaudeModels
{
    /// <summary>The platform's shared default model - Boardroom
    /// resolves models straight from its own registry, but must speak the
    /// same ids as the rest of the platform. Kept in step by
    /// TestProviderModelSeedPin (Core.Tests).</summary>
    public const string PlatformDefault = "claude-opus-5";

    /// <summary>Retired model families - chatmodel.v12 disables them in the
    /// registry; the resolver's alias step swaps them for the provider's
    /// default model. Same ids the dependency-manager assistant's checklist
    /// explains to operators.</summary>
    public static bool IsRetired(string model) =>
        model.StartsWith("claude-3") || model.StartsWith("claude-opus-4")
     || model.StartsWith("claude-sonnet-4") || model.StartsWith("claude-haiku-3");

    /// <summary>Always-thinking models - Claude decides when to
    /// reason, and every request also carries the task budget knob.</summary>
    public static bool IsAlwaysThinking(string model) =>
        model.StartsWith("claude-fable-") || model.StartsWith("claude-mythos-");

    /// <summary>Sampling controls removed on this model - its
    /// requests omit temperature and top-p entirely or get a 400. Boardroom
    /// sends neither for any claude- model; other clients gate on this. The
    /// claude- prefix predates this rule and is kept as-is so unrecognised ids
    /// fall through to omitting them too, same as under the old code.</summary>
    public static bool IsSamplingRemoved(string model) =>
        IsAlwaysThinking(model) || model.StartsWith(PlatformDefault) || model.StartsWith("claude-sonnet-5")
     || model.StartsWith("claude-opus-4-7") || model.StartsWith("claude-opus-4-8")
     || (model.StartsWith("claude-") && !IsRetired(model) && !model.StartsWith("claude-haiku-4-5"));

    /// <summary>Models that accept, and therefore explicitly get, the
    /// adaptive thinking parameter: Opus 5, Sonnet 5, Opus 4.7, and Opus 4.8.
    /// Everything else sends its own request unchanged - no budget parents,
    /// which Claude 4 rejects.</summary>
    public static bool SendsAdaptiveThinking(string model) =>
        model.StartsWith(PlatformDefault) || model.StartsWith("claude-sonnet-5")
     || model.StartsWith("claude-opus-4-7") || model.StartsWith("claude-opus-4-8");

    /// <summary>Models that accept a server-side fallback request - the
    /// always-thinking tier and the platform default. That is
    /// why the fallback slot is hidden whenever the conversation's main model
    /// isn't on this list; the capability gate and the chip visibility are
    /// the same rule.</summary>
    public static bool SupportsServerSideFallback(string model) =>
        IsAlwaysThinking(model) || model.StartsWith(PlatformDefault);

    /// <summary>Everything the model picker and its selectability rule are
    /// built from, in display order, with the per-million pricing the
    /// registry is seeded with - one table, so the UI and v13 can't drift.
    /// The picker shows this fixed set regardless of the disabled flag;
    /// models disabled by v12 stay pickable so a saved selection still
    /// resolves through the alias.</summary>
    public static readonly (string Code, string Display, int InCpm, int OutCpm, int Context)[] PickerLineup =
    {
        ("claude-fable-5", "Claude Fable 5", 10, 50, 1_000_000),
        ("claude-opus-5", "Claude Opus 5", 5, 25, 1_000_000),
        ("claude-sonnet-5", "Claude Sonnet 5", 3, 15, 1_000_000),
        ("claude-haiku-4-5", "Claude Haiku 4.5", 1, 5, 200_000),
    };
}
