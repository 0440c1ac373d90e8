/*
 * Checks which markdown renderer the client registration supplies, and that the Markdig renderer
 * renders tables and escapes raw HTML.
 */
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Agents.Client;

namespace TELTATRO.Agents.Client.Tests;

public class MarkdownTests
{
	/// <summary>
	/// A minimal pipe table. The built-in renderer leaves it without a &lt;table&gt;, while the
	/// Markdig renderer produces cells such as &lt;td&gt;2&lt;/td&gt;.
	/// </summary>
	private const string Table = "| a | b |\n|---|---|\n| 1 | 2 |";

	[Fact]
	public void T6_built_in_renderer_by_default_and_Markdig_after_AddMarkdigRenderer()
	{
		var services = new ServiceCollection().AddAgentsAPIClient(_ => { });
		var builtIn = services.BuildServiceProvider().GetRequiredService<IChatMarkdownRenderer>();
		Assert.IsType<BuiltInMarkdownRenderer>(builtIn);
		Assert.DoesNotContain("<table>", builtIn.ToHtml(Table));

		// AddMarkdigRenderer on the same collection changes what resolves, so the later
		// registration wins.
		var markdig = services.AddMarkdigRenderer().BuildServiceProvider().GetRequiredService<IChatMarkdownRenderer>();
		Assert.IsType<MarkdownRenderer>(markdig);
		Assert.Contains("<td>2</td>", markdig.ToHtml(Table));
	}

	[Fact]
	public void Markdig_renderer_escapes_raw_html()
	{
		var html = new MarkdownRenderer().ToHtml("Hi <script>alert(1)</script>");
		Assert.DoesNotContain("<script>", html);
		Assert.Contains("&lt;script&gt;", html);
	}
}
