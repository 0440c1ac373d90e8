namespace TELTATRO.Agents.Client.Widget.Models;

/// <summary>
/// A message's optional provenance line, rendered between the message body
/// and its action row. Absent on almost every message.
/// </summary>
/// <param name="Speaker">
/// Who produced the message — a single letter, "A" = agent (the
/// conversation's own agent) or "E" = external agent.
/// </param>
/// <param name="Link">
/// Where the message came from, for <c>"E"</c>-speaker provenance only;
/// null otherwise.
/// </param>
/// <remarks>
/// Bundling speaker and link in one record makes "this speaker letter needs
/// a link to be renderable" a constructor-level guarantee instead of a
/// convention two plain strings would have to uphold across every call site.
/// </remarks>
public sealed record ChatMessageFrom(string Speaker, string? Link = null);
