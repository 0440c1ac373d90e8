using System;

namespace TELTATRO.Agents.Core.MultiTenancy;

/// <summary>
/// A tenant application: what <see cref="ICurrentTenant"/> describes once its API key resolves.
/// </summary>
public class Application
{
	public Guid ID { get; set; }
	public string Code { get; set; } = "";
	public string DisplayName { get; set; } = "";
	/// <summary>Hash of the application's API key; the raw key is never stored.</summary>
	public string APIKeyHash { get; set; } = "";
	public string ConnectionString { get; set; } = "";
}
