using TELTATRO.Agents.Client.Widget.Models;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Abstraction over the Prompt Block catalog endpoint, so the host app can supply its own
/// implementation without depending on <see cref="IChatAPIClient"/>.
/// </summary>
public interface IBlockCatalogClient
{
    /// <summary>
    /// Fetches the full block catalog (labels + descriptions only; bodies load separately).
    /// Never throws — returns an empty list on any failure.
    /// </summary>
    Task<List<BlockInfo>> GetBlocks(CancellationToken ct = default);

    /// <summary>
    /// Fetches a single skill's full body text (GET /api/skills/{code}/body).
    /// Returns null when it is unavailable. Never throws.
    /// </summary>
    Task<string?> GetSkillBody(string skillCode, CancellationToken ct = default);
}
