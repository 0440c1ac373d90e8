using System.Collections.Generic;

using TELTATRO.Agents.Core;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Body of the request that stores a conversation's draft attachments:
/// one <see cref="DraftAttachment"/> per draft, in stage order.
/// </summary>
/// <param name="Drafts">The drafts to persist, in stage order.</param>
public sealed record StoreAttachmentsRequest(IReadOnlyList<DraftAttachment> Drafts);
