// Stand-in for the Agents API server: its in-memory store, its site-assistant staging and the plain
// stand-in for the language model.
using System.Text.Json;
using System.Text.RegularExpressions;
using TELTATRO.Agents.Core;

namespace AgentsApi;

public record ModelEntry(string Code, string DisplayName, string Provider);
public record SkillEntry(string Code, string Name, string Description, string Body);
public record BlockEntry(string Code, string FriendlyName, string Description, string SkillCode, string Price);

/// <summary>
/// The content of seed.json.
/// </summary>
public class Seed
{
	public List<Agent> Agents { get; set; } = new();
	public List<ModelEntry> Models { get; set; } = new();
	public List<SkillEntry> Skills { get; set; } = new();
	public List<ContentVoice> Voices { get; set; } = new();
	public List<BlockEntry> PromptBlocks { get; set; } = new();
}

/// <summary>
/// One chat turn as both chat routes receive it: the typed client's body and the widget's body
/// bind to the same record (property names match case-insensitively).
/// </summary>
public record TurnBody(
	string? Message, string? UserMessage, Guid? ConversationID,
	string? ReferenceID, string? ScopeKind, string? Source, string? UserIdentity,
	string? OverrideModel, string? OverrideProvider, string? Model, string? Provider,
	string? ExtraSystemContext, Guid? SelectedBusinessID,
	string? HostApp, string? CurrentRoute, string? RouteLabel, string? VoiceCode,
	List<ChatAttachment>? Attachments)
{
	public string Text => (UserMessage ?? Message ?? "").Trim();
}

/// <summary>
/// What a turn produced: the reply, the files written and the figures the chat reply reports.
/// </summary>
public record TurnResult(Conversation Conversation, Agent Agent, string Reply, List<string> Files,
	string Model, string Provider, int TokensIn, int TokensOut, int LatencyMs);

public record SiteChange(string HostApp, Guid ConversationID, string File, string Content, DateTimeOffset At);

public class Store
{
	public Seed Seed { get; }
	public readonly object Lock = new();
	public readonly Dictionary<Guid, Conversation> Conversations = new();
	public readonly Dictionary<Guid, List<Message>> Messages = new();
	public readonly List<AgentUserPersona> Personas = new();
	public readonly List<SiteChange> Pending = new();
	/// <summary>Files kept per host app (committed or published), by file name.</summary>
	public readonly Dictionary<string, Dictionary<string, string>> SiteFiles = new();
	public readonly Dictionary<string, DateTimeOffset> LastWrite = new();
	public readonly Dictionary<string, DateTimeOffset> LastPublish = new();

	private static readonly Regex FileName = new(@"\b[\w\-/]+\.[A-Za-z][A-Za-z0-9]{0,7}\b");

	public Store(string seedPath)
	{
		Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
	}

	public Agent? FindAgent(string code) =>
		Seed.Agents.FirstOrDefault(a => string.Equals(a.FriendlyID, code, StringComparison.OrdinalIgnoreCase));

	public Conversation Create(string agentCode, Guid? id = null, TurnBody? body = null)
	{
		var now = DateTime.UtcNow;
		var c = new Conversation
		{
			ID = id ?? Guid.NewGuid(), AgentCode = agentCode, CreatedAt = now, UpdatedAt = now,
			Source = body?.Source ?? Conversation.UserSource, UserIdentity = body?.UserIdentity,
			ReferenceID = body?.ReferenceID, ScopeKind = body?.ScopeKind
		};
		Conversations[c.ID] = c;
		Messages[c.ID] = new List<Message>();
		return c;
	}

	/// <summary>
	/// Runs one turn: stores the user message, lets the stand-in write the reply (staging a file
	/// change for each file named when a host app is given), stores the reply.
	/// </summary>
	public TurnResult Turn(Agent agent, TurnBody body)
	{
		var started = DateTime.UtcNow;
		lock (Lock)
		{
			var conv = body.ConversationID is { } id && Conversations.TryGetValue(id, out var found)
				? found
				: Create(agent.FriendlyID, body.ConversationID, body);
			var list = Messages[conv.ID];
			if (list.Count == 0)
				conv.Title = body.Text.Length > 60 ? body.Text[..57] + "..." : body.Text;

			var model = Seed.Models.FirstOrDefault(m => m.Code == (body.OverrideModel ?? body.Model)) ?? Seed.Models[0];
			var provider = body.OverrideProvider ?? body.Provider ?? model.Provider;
			var voice = Seed.Voices.FirstOrDefault(v => v.FriendlyID == body.VoiceCode);

			var files = new List<string>();
			if (!string.IsNullOrEmpty(body.HostApp))
				foreach (Match m in FileName.Matches(body.Text))
					if (!files.Contains(m.Value))
					{
						files.Add(m.Value);
						var at = DateTimeOffset.UtcNow;
						Pending.Add(new SiteChange(body.HostApp, conv.ID, m.Value, $"<!-- {body.Text} -->", at));
						LastWrite[body.HostApp] = at;
					}

			var reply = Compose(agent, body, model, voice, files, list.Count / 2 + 1);
			int tokensIn = Words(body.Text) + Words(body.ExtraSystemContext ?? "");
			int tokensOut = Words(reply);
			var now = DateTime.UtcNow;
			int latency = (int)(now - started).TotalMilliseconds;
			list.Add(new Message { ID = Guid.NewGuid(), ConversationID = conv.ID, Role = "user", Content = body.Text, CreatedAt = now });
			list.Add(new Message
			{
				ID = Guid.NewGuid(), ConversationID = conv.ID, Role = "assistant", Content = reply, CreatedAt = now,
				ModelUsed = model.Code, ProviderUsed = provider, TokensIn = tokensIn, TokensOut = tokensOut, LatencyMs = latency
			});
			conv.UpdatedAt = now;
			return new TurnResult(conv, agent, reply, files, model.Code, provider, tokensIn, tokensOut, latency);
		}
	}

	private static int Words(string s) => s.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;

	/// <summary>
	/// The stand-in for the language model: a reply built from the request itself.
	/// </summary>
	private static string Compose(Agent agent, TurnBody body, ModelEntry model, ContentVoice? voice, List<string> files, int turn)
	{
		var text = body.Text;
		var words = text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
		var longest = words.OrderByDescending(w => w.Length).FirstOrDefault() ?? "";
		var parts = new List<string>
		{
			$"{agent.Name} here, turn {turn}, answering with {model.DisplayName}.",
			$"You wrote {words.Length} word{(words.Length == 1 ? "" : "s")}: \"{text}\"; the longest is \"{longest}\"."
		};
		if (voice is not null)
			parts.Add($"In the {voice.Name} voice ({voice.Tagline.TrimEnd('.')}), reversed it reads: \"{string.Join(' ', words.Reverse())}\".");
		if (!string.IsNullOrWhiteSpace(body.ExtraSystemContext))
		{
			var first = body.ExtraSystemContext.Trim().Split('\n')[0].Trim();
			parts.Add($"I was also given {Words(body.ExtraSystemContext)} words of context, starting \"{first}\".");
		}
		if (!string.IsNullOrEmpty(body.RouteLabel ?? body.CurrentRoute))
			parts.Add($"You are on {body.RouteLabel ?? body.CurrentRoute}.");
		if (body.Attachments is { Count: > 0 } att)
			parts.Add($"Attached: {string.Join(", ", att.Select(a => $"{a.FileName} ({a.MediaType})"))}.");
		if (files.Count > 0)
			parts.Add($"I wrote {string.Join(", ", files)} for {body.HostApp}; the change is staged until you commit or publish it.");
		return string.Join(" ", parts);
	}
}
