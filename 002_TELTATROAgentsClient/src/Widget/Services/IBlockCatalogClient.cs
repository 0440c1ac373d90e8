using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.Agents.Client.Widget.Models;

namespace TELTATRO.Agents.Client.Widget.Services
{
    /// <summary>
    /// The narrow client-side capability the agent-blocks browser tab needs, split out of
    /// <see cref="IChatAPIClient"/> (ISP) so embedders that don't host the tab aren't
    /// forced to implement it. <see cref="ChatPanelView"/>'s tab discovery looks this up
    /// as an optional service and shows the tab only when one is registered. Embedders that don't want the tab
    /// implement only IChatAPIClient.
    /// </summary>
    public interface IBlockCatalogClient
    {
        /// <summary>Listable blocks, each projected through BlockInfo (labels + descriptions only;
        /// bodies load separately). Never throws — returns an empty list on any failure.</summary>
        Task<List<BlockInfo>> GetBlocks(CancellationToken ct = default);

        /// <summary>One skill's full instruction body (GET /api/skills/{code}/body) — the Skills tab's
        /// View source; null when unavailable. Never throws.</summary>
        Task<string?> GetSkillBody(string skillCode, CancellationToken ct = default);
    }
}
