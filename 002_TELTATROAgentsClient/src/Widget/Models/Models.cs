#nullable enable
using System;
using System.Collections.Generic;

namespace TELTATRO.Agents.Client.Widget.Models;

/// <summary>
/// AttachedFiles defaults to null, so callers sending a turn without attachments can leave it out.
/// </summary>
public sealed record ChatTurnInput(
string UserMessage,
string Model,
IEnumerable<string> SkillIDs,
string? HostApp,
bool LockModel,
string? Persona,
string? CurrentRoute,
string? RouteLabel,
string? ExtraSystemContext,
string? Provider,
string? VoiceCode,
IReadOnlyList<string>? AttachedFiles = null);

public class ConversationInfo
{
public string ID { get; set; } = "";
/// <summary>
/// Title starts as "New Chat"; UserTitle is separate and stays null unless set.
/// </summary>
public string Title { get; set; } = "New Chat";
public string? UserTitle { get; set; }
public DateTime CreatedAt { get; set; }
public DateTime UpdatedAt { get; set; }
}

public class ModelInfo
{
public string ID { get; set; } = "";
public string Name { get; set; } = "";
public string? Provider { get; set; }
}

public class SkillInfo
{
public string ID { get; set; } = "";
public string Name { get; set; } = "";
public string Description { get; set; } = "";
public bool Default { get; set; }
}

public class VoiceInfo
{
public string FriendlyID { get; set; } = "";
public string Name { get; set; } = "";
public string Tagline { get; set; } = "";
public string Kind { get; set; } = "";
/// <summary>
/// Defaults to a fixed hex colour so a voice that sets none still gets an accent.
/// </summary>
public string AccentColor { get; set; } = "#0ea5e9";
public string? Family { get; set; }
public int Level { get; set; }
}
