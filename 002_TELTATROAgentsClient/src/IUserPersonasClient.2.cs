using TELTATRO.Agents.Core;

namespace TELTATRO.Agents.Client;

/// <summary>
/// Client-side contract for the user-personas endpoints (GET/POST
/// /api/user-personas), kept separate from
/// <see cref="Widget.Services.IChatAPIClient"/>.
/// </summary>
public interface IUserPersonasClient
{
    /// <summary>
    /// Lists the personas for the given user identity.
    /// </summary>
    Task<List<AgentUserPersona>> ListUserPersonas(string userIdentity, CancellationToken ct = default);

    /// <summary>
    /// Creates or updates a persona and returns it as stored.
    /// </summary>
    Task<AgentUserPersona> UpsertUserPersona(AgentUserPersona persona, CancellationToken ct = default);
}
