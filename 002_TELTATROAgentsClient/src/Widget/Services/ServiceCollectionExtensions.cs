using System;
using System.Linq;
using System.Net.Http;

using TELTATRO.Common.Logging;
using TELTATRO.Common.SimpleLogging.Console;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Dependency-injection extensions that make a Blazor host wire up the
/// agent chat client with a couple of lines in <c>Program.cs</c>.
/// </summary>
public static class ServiceCollectionExtensions
{
	/// <summary>
	/// Named <see cref="System.Net.Http.IHttpClientFactory"/> client that
	/// <see cref="AddB3AgentsChat"/> registers. Exposed so a host that
	/// needs a second client against the same agents service (rare) can
	/// reuse the registration shape.
	/// </summary>
	public const string HttpClientName = "B3AgentsChat";

	/// <summary>
	/// Registers the agents chat client and the block catalog client (both
	/// scoped), plus default <see cref="IChatMarkdownRenderer"/> ->
	/// <see cref="BuiltInMarkdownRenderer"/> and <see cref="IErrorLogger"/>
	/// bindings when the host has not supplied its own.
	/// </summary>
	/// <param name="services">The host's service collection.</param>
	/// <param name="agentsBaseURL">
	/// Base URL of the BusinessLayer/Agents service — for example
	/// <c>https://localhost:44330</c>. Trailing slash is stripped.
	/// </param>
	/// <param name="apiKey">
	/// API key the agents service expects in the <c>X-API-Key</c> header.
	/// </param>
	/// <param name="agentCode">
	/// The agent this client conversation targets, passed to
	/// <see cref="AgentsChatAPIClient"/>.
	/// </param>
	public static IServiceCollection AddB3AgentsChat(
		this IServiceCollection services,
		string agentsBaseURL,
		string apiKey,
		string agentCode)
	{
		// A second call would otherwise add another IChatAPIClient registration with its own URL,
		// key and agent code. The IAgentChatClient guard is separate, so using both registration
		// paths is not blocked here.
		if (services.Any(d => d.ServiceType == typeof(IChatAPIClient)))
			throw new InvalidOperationException(
				"AddB3AgentsChat has already been called. Multi-agent hosts must "
				+ "register IChatAPIClient implementations manually.");

		// TryAdd only binds when nothing is registered yet, so a renderer or logger the host
		// registered before this call is kept.
		services.TryAddSingleton<IChatMarkdownRenderer, BuiltInMarkdownRenderer>();
		services.TryAddSingleton<IErrorLogger, ConsoleErrorLogger>();

		string baseURL = agentsBaseURL.TrimEnd('/');
		services.AddHttpClient(
			name : HttpClientName,
			configureClient : c =>
			{
				c.BaseAddress = new Uri(baseURL + "/");
				// Configure runs once per created HttpClient, so the header is added once per
				// instance and sent on every request.
				c.DefaultRequestHeaders.Add("X-API-Key", apiKey);
				c.Timeout = TimeSpan.FromMinutes(10.0); // streaming endpoint, room for slow tool chains
			});

		// SCOPED so each Blazor circuit (each tab) gets its own client instance.
		services.AddScoped<IChatAPIClient>(sp => new AgentsChatAPIClient(
			errorLogger	 : sp.GetRequiredService<IErrorLogger>(),
			http		 : sp.GetRequiredService<IHttpClientFactory>().CreateClient(HttpClientName),
			agentCode	 : agentCode));

		// Block catalog client — scoped, on the same named HttpClient the
		// chat client uses.
		services.AddScoped<IBlockCatalogClient>(
			sp => new BlockCatalogHttpClient(
				http	 : sp.GetRequiredService<IHttpClientFactory>().CreateClient(HttpClientName),
				errorLogger : sp.GetRequiredService<IErrorLogger>()));

		return services;
	}

	/// <summary>
	/// Registers a host-supplied <see cref="IAgentChatClient"/>.
	/// <typeparamref name="TClient"/> is resolved as a scoped service with the
	/// default <see cref="IChatMarkdownRenderer"/> /
	/// <see cref="IErrorLogger"/> bindings alongside it.
	/// </summary>
	public static IServiceCollection AddB3AgentChatClient<TClient>(this IServiceCollection services)
		where TClient : class, IAgentChatClient
	{
		// This must run before the AddScoped below. The guard looks for an existing
		// IAgentChatClient, so registering first would make every call throw.
		AddAgentChatClientDefaults(services);
		services.AddScoped<IAgentChatClient, TClient>();
		return services;
	}

	/// <summary>
	/// Like <see cref="AddB3AgentChatClient{TClient}"/>, for clients that
	/// need non-DI construction (factory delegate).
	/// </summary>
	public static IServiceCollection AddB3AgentChatClient(
		this IServiceCollection              services,
		Func<IServiceProvider, IAgentChatClient> createClient)
	{
		AddAgentChatClientDefaults(services);
		// TService is inferred as IAgentChatClient from the delegate's return type, so a second
		// call trips the same guard.
		services.AddScoped(createClient);
		return services;
	}

	/// <summary>
	/// Registers an in-memory <see cref="IChatDraftStore"/> singleton so a
	/// host that does not supply its own durable implementation keeps drafts
	/// for the lifetime of the process; a process restart loses them. The
	/// <c>TryAdd</c> registration means a host that already bound its own
	/// <see cref="IChatDraftStore"/> keeps its binding.
	/// </summary>
	public static IServiceCollection AddB3ChatDrafts(this IServiceCollection services)
	{
		services.TryAddSingleton<IChatDraftStore, InMemoryChatDraftStore>();
		return services;
	}

	private static void AddAgentChatClientDefaults(IServiceCollection services)
	{
		if (services.Any(d => d.ServiceType == typeof(IAgentChatClient)))
			throw new InvalidOperationException(
				"AddB3AgentChatClient has already been called. Register a second "
				+ "IAgentChatClient manually, or pass it to ChatPanelView's "
				+ "AgentChatClient parameter.");

		services.TryAddSingleton<IChatMarkdownRenderer, BuiltInMarkdownRenderer>();
		services.TryAddSingleton<IErrorLogger, ConsoleErrorLogger>();
	}
}
