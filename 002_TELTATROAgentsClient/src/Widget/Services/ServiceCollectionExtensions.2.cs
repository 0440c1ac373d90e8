using System.Net.Http.Headers;
using TELTATRO.Common.Logging;
using TELTATRO.Common.SimpleLogging.Console;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace TELTATRO.Agents.Client.Widget.Services;

public static class ServiceCollectionExtensions
{
    public const string HttpClientName = "B3AgentsChat";

    public static IServiceCollection AddB3AgentsChat(
        this IServiceCollection services,
        string agentsBaseURL,
        string apiKey,
        string agentCode)
    {
        // A second call would register a second IChatAPIClient alongside the first, so it fails
        // fast instead.
        if (services.Any(d => d.ServiceType == typeof(IChatAPIClient)))
        {
            throw new InvalidOperationException("AddB3AgentsChat has already been called. Multi-agent hosts must register IChatAPIClient implementations manually.");
        }

        // TryAdd keeps any renderer or logger the host registered before this call.
        services.TryAddSingleton<IChatMarkdownRenderer, BuiltInMarkdownRenderer>();
        services.TryAddSingleton<IErrorLogger, ConsoleErrorLogger>();

        var baseURL = agentsBaseURL.TrimEnd('/');

        services.AddHttpClient(HttpClientName, c =>
        {
            c.BaseAddress = new Uri(baseURL + "/");
            c.DefaultRequestHeaders.Add("X-API-Key", apiKey);
            // The long timeout allows for slow, streamed chat replies; the default is 100 seconds.
            c.Timeout = TimeSpan.FromMinutes(10);
        });

        // Both clients are scoped and use the same named client, sharing its base address and
        // X-API-Key header.
        services.AddScoped<IChatAPIClient>(sp =>
        {
            var logger = sp.GetRequiredService<IErrorLogger>();
            var httpClientFactory = sp.GetRequiredService<IHttpClientFactory>();
            return new AgentsChatAPIClient(logger, httpClientFactory.CreateClient(HttpClientName), agentCode);
        });

        services.AddScoped<Services.IBlockCatalogClient>(sp =>
        {
            var logger = sp.GetRequiredService<IErrorLogger>();
            var http = sp.GetRequiredService<IHttpClientFactory>().CreateClient(HttpClientName);
            return new BlockCatalogHttpClient(http, logger);
        });

        return services;
    }
}
