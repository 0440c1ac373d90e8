using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.Agents.Core;

namespace TELTATRO.Agents.Client
{
    /// <summary>Client-side surface for the per-user persona store: the reverse-lookup list of a user's personas and the per-persona update.</summary>
    public interface IUserPersonasClient
    {
        /// <summary>
        /// Looked up by userIdentity alone; the result is a list, so a user may have several
        /// personas or none.
        /// </summary>
        Task<List<AgentUserPersona>> ListUserPersonas(string userIdentity, CancellationToken ct = default);

        /// <summary>
        /// Creates or updates a persona and returns it as stored.
        /// </summary>
        Task<AgentUserPersona?> UpsertUserPersona(AgentUserPersona persona, CancellationToken ct = default);
    }
}
