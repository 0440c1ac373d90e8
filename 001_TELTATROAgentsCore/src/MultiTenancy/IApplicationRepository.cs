/*
 * Async store of Application records: look one up by API key hash or by code, list them all, or
 * upsert one; both lookups may return null when nothing matches.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TELTATRO.Agents.Core.MultiTenancy;

public interface IApplicationRepository
{
    Task<Application?> GetByAPIKeyHash(string apiKeyHash, CancellationToken ct = default);
    Task<Application?> GetByCode(string code, CancellationToken ct = default);
    Task<IReadOnlyList<Application>> List(CancellationToken ct = default);
    Task<Application> Upsert(Application app, CancellationToken ct = default);
}
