using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.Agents.Client.Widget.Models;
using TELTATRO.Common.Logging;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Fetches the Prompt Block catalog from the Agents backend
/// (GET /api/prompt-blocks). Reuses the same registered HttpClient
/// <see cref="ServiceCollectionExtensions.HttpClientName"/> that chat traffic uses,
/// which is already configured with the base address and API key header.
/// Every failure is logged and swallowed, so callers never see an exception from this class,
/// including when their token cancels the request.
/// </summary>
public class BlockCatalogHttpClient : IBlockCatalogClient
{
    private readonly HttpClient _http;
    private readonly IErrorLogger _errorLogger;

    public BlockCatalogHttpClient(HttpClient http, IErrorLogger errorLogger)
    {
        _http = http;
        _errorLogger = errorLogger;
    }

    public async Task<List<BlockInfo>> GetBlocks(CancellationToken ct = default)
    {
        try
        {
            using var resp = await _http.GetAsync("api/prompt-blocks", ct);
            resp.EnsureSuccessStatusCode();
            var json = await resp.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(json);

            // The JSON names differ from the property names: code goes to Name, friendlyName to
            // FriendlyID and skillCode to SkillFile. A root that is not an array throws here, and
            // the catch below handles it.
            return doc.RootElement.EnumerateArray()
                .Select(e => new BlockInfo
                {
                    Name = ReadString(e, "code"),
                    FriendlyID = ReadString(e, "friendlyName"),
                    Description = ReadString(e, "description"),
                    SkillFile = ReadString(e, "skillCode"),
                    Price = ReadString(e, "price")
                })
                .ToList();
        }
        catch (Exception ex)
        {
            _errorLogger.AddToErrorLog(ex, "BlockCatalogHttpClient: GET /api/prompt-blocks failed");
            // A failed fetch and an empty catalogue both come back as an empty list.
            return new List<BlockInfo>();
        }
    }

    // The "See more..." expander on the Prompt Blocks
    // accordion fetches full markdown body on demand. Any failure (network, 4xx,
    // empty skillCode) returns null so the caller can leave Content unset.
    public async Task<string?> GetSkillBody(string skillCode, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(skillCode))
            return null;

        try
        {
            using var resp = await _http.GetAsync($"api/skills/{Uri.EscapeDataString(skillCode)}/body", ct);
            // A non-success status returns null without logging. Only thrown exceptions reach the
            // error log.
            if (!resp.IsSuccessStatusCode)
                return null;
            return await resp.Content.ReadAsStringAsync(ct);
        }
        catch (Exception ex)
        {
            _errorLogger.AddToErrorLog(ex, $"BlockCatalogHttpClient: GET /api/skills/{skillCode}/body failed");
            return null;
        }
    }

    private static string ReadString(JsonElement el, string prop)
    {
        // A missing, null or non-string field reads as "". A numeric price, for example, becomes
        // "".
        if (el.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.String)
            return v.GetString() ?? "";
        return "";
    }
}
