using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TELTATRO.Agents.Core.PromptBlocks;

/// <summary>
/// Follows the same two-layer rules as prompt blocks. ListActive runs on every message, so it is on
/// the hot path. Delete reverts a customised skill to stock, and Disable has no effect on skills
/// that are stock only.
/// </summary>
public interface ISkillRepository
{
    /// <summary>Active skills with effective text and trigger set - what SkillResolver scans per message.</summary>
    Task<IReadOnlyList<Skill>> ListActive(CancellationToken ct = default);

    /// <summary>All skills (active + disabled) with effective text. Powers /v1/admin/skills.</summary>
    Task<IReadOnlyList<Skill>> ListAll(CancellationToken ct = default);

    /// <summary>Single skill by code, effective text resolved. Null if neither stock nor custom defines it.</summary>
    Task<Skill?> GetByCode(string code, CancellationToken ct = default);

    /// <summary>Create or update the custom layer. Promotes the skill: Source=custom, writes Source field.</summary>
    Task<Skill> Upsert(Skill skill, CancellationToken ct = default);

    /// <summary>Flip a custom skill to disabled. Stock-only skills aren't affected (their file is still loaded until restart).</summary>
    Task Disable(string code, CancellationToken ct = default);

    /// <summary>Remove the custom layer entirely. For stock-customized skills, this reverts to the stock default. For custom-only skills, the skill disappears.</summary>
    Task Delete(string code, CancellationToken ct = default);
}
