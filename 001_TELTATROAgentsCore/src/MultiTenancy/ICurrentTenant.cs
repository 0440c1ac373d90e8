using System;

namespace TELTATRO.Agents.Core.MultiTenancy;

/// <summary>
/// Per-request tenant context. The middleware sets this after resolving
/// the X-API-Key. Repositories and tools read it to decide which DB to use.
/// </summary>
public interface ICurrentTenant
{
    /// <summary>
    /// Check this before reading the other members: they only describe a tenant once a key has been
    /// resolved.
    /// </summary>
    bool IsSet { get; }
    Guid ApplicationId { get; }
    string ApplicationCode { get; }
    string DisplayName { get; }
    /// <summary>
    /// The tenant's own database connection string, which is what keeps each tenant's data
    /// separate.
    /// </summary>
    string ConnectionString { get; }
}
