/*
 * Bundles the input of one chat turn: the message, the model and the skill IDs, plus optional
 * context such as persona, route, provider, voice and attached files.
 */
#nullable enable
using System;
using System.Collections.Generic;

namespace TELTATRO.Agents.Client.Widget.Models;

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
