using System.Net.Http;
using System.Text.Json;
using TELTATRO.Agents.Client.Widget.Models;
using TELTATRO.Common.Logging;

namespace TELTATRO.Agents.Client.Widget.Services;

/// <summary>
/// Fetches the Prompt Block catalog from the Agents backend
/// (GET /api/prompt-blocks). Reuses the same registered HttpClient
/// <see cref="ServiceCollectionExtensions.HttpClientName"/> that chat traffic uses,
/// which is already configured with the base address and API key header.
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
            // The path has no leading slash so it resolves under the base address, which the
            // registration always ends with "/".
            using var resp = await _http.GetAsync("api/prompt-blocks", ct);
            resp.EnsureSuccessStatusCode();
            var json = await resp.Content.ReadAsStringAsync(ct);
            // A root that is not a JSON array makes EnumerateArray throw, which lands in the catch
            // and yields an empty list.
            using var doc = JsonDocument.Parse(json);
            return doc.RootElement.EnumerateArray().Select(e => new BlockInfo
            {
                Name = ReadString(e, "code"),
                FriendlyID = ReadString(e, "friendlyName"),
                Description = ReadString(e, "description"),
                SkillFile = ReadString(e, "skillCode"),
                Price = ReadString(e, "price")
            }).ToList();
        }
        catch (Exception ex)
        {
            // Any failure, including a non-success status from EnsureSuccessStatusCode or a
            // cancellation, is logged and turned into an empty list so callers never see an
            // exception.
            _errorLogger.AddToErrorLog(ex, "BlockCatalogHttpClient: GET /api/prompt-blocks failed");
            return new List<BlockInfo>();
        }
    }

    public async Task<string?> GetSkillBody(string skillCode, CancellationToken ct = default)
    {
        // Null, empty or whitespace codes skip the request entirely.
        if (string.IsNullOrWhiteSpace(skillCode)) return null;
        try
        {
            // The code is escaped so characters such as "/" or "?" stay inside one path segment.
            using var resp = await _http.GetAsync($"api/skills/{Uri.EscapeDataString(skillCode)}/body", ct);
            // Unlike GetBlocks, a non-success status returns null without logging.
            if (!resp.IsSuccessStatusCode) return null;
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
        // Missing, null or non-string properties all read as "", so a number-typed price becomes
        // "".
        return el.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
    }
}
