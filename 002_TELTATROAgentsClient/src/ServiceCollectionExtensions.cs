using System;
using Markdig;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace TELTATRO.Agents.Client
{
	/// <summary>
	/// DI wiring for the frontend. Register IAgentsAPIClient + the built-in Markdown renderer here;
	/// call <see cref="AddMarkdigRenderer"/> afterwards to swap in the Markdig-backed renderer.
	/// </summary>
	public static class ServiceCollectionExtensions
	{
		public static IServiceCollection AddAgentsAPIClient(this IServiceCollection services, Action<AgentsAPIClientOptions> configure)
		{
			services.Configure(configure);
			// The same implementation is registered as a typed client for both interfaces, and
			// each gets its own HttpClient registration.
			services.AddHttpClient<IAgentsAPIClient, AgentsAPIClient>();
			services.AddHttpClient<IUserPersonasClient, AgentsAPIClient>();
			// TryAdd leaves an existing renderer registration in place, so a renderer registered
			// earlier is kept.
			services.TryAddSingleton<IChatMarkdownRenderer, BuiltInMarkdownRenderer>();
			return services;
		}

		/// <summary>
		/// Swap the built-in renderer for the Markdig-backed one (tables, task lists, etc.).
		/// </summary>
		public static IServiceCollection AddMarkdigRenderer(this IServiceCollection services)
		{
			// Replace overrides the renderer regardless of order relative to AddAgentsAPIClient.
			// If it runs first, the later TryAdd does nothing.
			services.Replace(ServiceDescriptor.Singleton<IChatMarkdownRenderer, MarkdownRenderer>());
			return services;
		}
	}
}
