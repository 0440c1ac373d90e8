/*
 * Hosts an interactive server-rendered Blazor app wired to the agents chat client, with drafts and
 * Markdig rendering, taking the API address, key and agent code from the AgentsApi configuration
 * section.
 */
using ChatHost.Components;
using TELTATRO.Agents.Client;
using TELTATRO.Agents.Client.Widget.Services;

var builder = WebApplication.CreateBuilder(args);
// Serves the library's _content/ files and blazor.web.js from the build output in every environment.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var api = builder.Configuration.GetSection("AgentsApi");
builder.Services.AddB3AgentsChat(
	api["BaseUrl"] ?? "http://127.0.0.1:5080",
	api["ApiKey"] ?? "dev-key",
	api["AgentCode"] ?? "assistant");
builder.Services.AddB3ChatDrafts();
builder.Services.AddMarkdigRenderer();

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
