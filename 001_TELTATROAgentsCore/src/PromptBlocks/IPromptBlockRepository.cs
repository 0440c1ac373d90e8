using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TELTATRO.Agents.Core.PromptBlocks;

/// <summary>
/// Prompt blocks come in two layers, stock and custom, and every read returns the effective text
/// after they are merged. Disable keeps the custom layer but switches it off. Delete removes the
/// custom layer, which reverts a customised block to stock or removes a custom-only block.
/// </summary>
public interface IPromptBlockRepository
{
    /// <summary>Active blocks with effective text. Called per-message by PromptAssembler.</summary>
    Task<IReadOnlyList<PromptBlock>> ListActive(CancellationToken ct = default);

    /// <summary>All blocks (active + disabled) with effective text. Powers /v1/admin/prompt-blocks.</summary>
    Task<IReadOnlyList<PromptBlock>> ListAll(CancellationToken ct = default);

    /// <summary>Single block by name, effective text resolved. Null if neither stock nor custom defines it.</summary>
    Task<PromptBlock?> GetByCode(string code, CancellationToken ct = default);

    /// <summary>Create or update the custom layer. Promotes the block: Source=custom, writes Source field.</summary>
    Task<PromptBlock> Upsert(PromptBlock block, CancellationToken ct = default);

    /// <summary>Flip a custom block to disabled. Stock-only blocks aren't affected (their file is still loaded until restart).</summary>
    Task Disable(string code, CancellationToken ct = default);

    /// <summary>Remove the custom layer entirely. For stock-customized blocks, this reverts to the stock default. For custom-only blocks, the block disappears.</summary>
    Task Delete(string code, CancellationToken ct = default);
}
