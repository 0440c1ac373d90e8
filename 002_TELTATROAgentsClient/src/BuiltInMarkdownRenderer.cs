/*
 * Converts Markdown to HTML in one pass over the lines. ToHtml picks a block kind for each line:
 * fenced code, heading, blockquote, bullet or numbered item, blank line or paragraph text. It
 * shares an open-list tag and a pending paragraph buffer with FlushPara, OpenList and FlushList,
 * which close them before a different block is written. Text inside blocks goes through Inline,
 * which HTML-encodes everything between regex matches with Enc.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace TELTATRO.Agents.Client
{
	public sealed class BuiltInMarkdownRenderer : IChatMarkdownRenderer
	{
		/// <summary>
		/// Alternatives in order: inline code (group 1), ** or __ bold (2, 3), * or _ italic not
		/// touching letters or digits (4, 5), and link text plus an http or https URL (6, 7).
		/// </summary>
		private static readonly Regex InlineRx = new Regex(@"`([^`\n]+)`|\*\*(.+?)\*\*|__(.+?)__|(?<![A-Za-z0-9*])\*(?![ *])([^\n*]+?)\*(?![A-Za-z0-9*])|(?<![A-Za-z0-9_])_(?![ _])([^\n_]+?)_(?![A-Za-z0-9_])|\[([^\]\n]+)\]\((https?://[^\)\n""]+)\)", RegexOptions.Compiled);
		private static readonly Regex HeadingRx = new Regex(@"^(#{1,6})\s+(.*)$", RegexOptions.Compiled);
		private static readonly Regex OrderedRx = new Regex(@"^(\d{1,9})[.)]\s+(.*)$", RegexOptions.Compiled);

		public string ToHtml(string markdown)
		{
			if (string.IsNullOrEmpty(markdown)) return "";
			var sb = new StringBuilder();
			var lines = markdown.ReplaceLineEndings("\n").Split('\n');
			int i = 0;
			// listTag is "ul", "ol" or null while no list is open; para holds lines that have
			// already been inline-rendered.
			string? listTag = null;
			var para = new System.Collections.Generic.List<string>();

			while (i < lines.Length)
			{
				var line = lines[i];
				var trimmed = line.TrimStart();
				if (trimmed.StartsWith("```"))
				{
					FlushPara(sb, para); FlushList(sb, ref listTag);
					i++;
					var code = new StringBuilder();
					// Fenced lines are kept raw, untrimmed and without inline formatting; an
					// unclosed fence runs to the end of the input.
					for (; i < lines.Length && !lines[i].TrimStart().StartsWith("```"); i++)
					{
						if (code.Length > 0) code.Append('\n');
						code.Append(lines[i]);
					}
					if (i < lines.Length) i++;
					sb.Append("<pre><code>").Append(Enc(code.ToString())).Append("</code></pre>");
					continue;
				}
				var h = HeadingRx.Match(trimmed);
				if (h.Success)
				{
					FlushPara(sb, para); FlushList(sb, ref listTag);
					// Levels shift down by two and are capped at 6, so "#" gives h3, "###" gives
					// h5 and "######" gives h6.
					int level = Math.Min(h.Groups[1].Value.Length + 2, 6);
					sb.Append("<h").Append(level).Append('>').Append(Inline(h.Groups[2].Value)).Append("</h").Append(level).Append('>');
					i++;
					continue;
				}
				if (trimmed.StartsWith(">"))
				{
					FlushPara(sb, para); FlushList(sb, ref listTag);
					var quote = new System.Collections.Generic.List<string>();
					for (; i < lines.Length; i++)
					{
						var t = lines[i].TrimStart();
						// The first line without a leading ">" ends the quote; at most one space
						// after ">" is stripped.
						if (!t.StartsWith(">")) break;
						var content = t.Substring(1);
						quote.Add(Inline(content.StartsWith(" ") ? content.Substring(1) : content));
					}
					sb.Append("<blockquote>").Append(string.Join("<br>", quote)).Append("</blockquote>");
					continue;
				}
				if (trimmed.StartsWith("- ") || trimmed.StartsWith("* "))
				{
					// Consecutive bullets share one ul; a numbered item after bullets closes it
					// and opens an ol, and item numbers are dropped.
					FlushPara(sb, para); OpenList(sb, ref listTag, "ul");
					sb.Append("<li>").Append(Inline(trimmed.Substring(2))).Append("</li>");
					i++;
					continue;
				}
				var ol = OrderedRx.Match(trimmed);
				if (ol.Success)
				{
					FlushPara(sb, para); OpenList(sb, ref listTag, "ol");
					sb.Append("<li>").Append(Inline(ol.Groups[2].Value)).Append("</li>");
					i++;
					continue;
				}
				// A blank line ends any open list and paragraph.
				if (string.IsNullOrWhiteSpace(line))
				{
					FlushList(sb, ref listTag); FlushPara(sb, para);
					i++;
					continue;
				}
				// Plain lines close an open list and gather into one paragraph joined with <br>.
				FlushList(sb, ref listTag);
				para.Add(Inline(line));
				i++;
			}
			FlushPara(sb, para); FlushList(sb, ref listTag);
			return sb.ToString();
		}

		private static void FlushPara(StringBuilder sb, System.Collections.Generic.List<string> lines)
		{
			if (lines.Count == 0) return;
			sb.Append("<p>").Append(string.Join("<br>", lines)).Append("</p>");
			lines.Clear();
		}

		private static void OpenList(StringBuilder sb, ref string? listTag, string tag)
		{
			if (listTag == tag) return;
			FlushList(sb, ref listTag);
			sb.Append('<').Append(tag).Append('>');
			listTag = tag;
		}

		private static void FlushList(StringBuilder sb, ref string? listTag)
		{
			if (listTag == null) return;
			sb.Append("</").Append(listTag).Append('>');
			listTag = null;
		}

		private static string Inline(string text)
		{
			var sb = new StringBuilder();
			int pos = 0;
			foreach (Match m in InlineRx.Matches(text))
			{
				// pos marks the end of the previous match, so unmatched text is encoded once and
				// in order.
				sb.Append(Enc(text.Substring(pos, m.Index - pos)));
				if (m.Groups[1].Success) sb.Append("<code>").Append(Enc(m.Groups[1].Value)).Append("</code>");
				else if (m.Groups[2].Success || m.Groups[3].Success)
				{
					var inner = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
					sb.Append("<strong>").Append(Enc(inner)).Append("</strong>");
				}
				else if (m.Groups[4].Success || m.Groups[5].Success)
				{
					var inner = m.Groups[4].Success ? m.Groups[4].Value : m.Groups[5].Value;
					sb.Append("<em>").Append(Enc(inner)).Append("</em>");
				}
				else sb.Append("<a href=\"").Append(Enc(m.Groups[7].Value))
					   .Append("\" rel=\"noopener noreferrer\" target=\"_blank\">").Append(Enc(m.Groups[6].Value)).Append("</a>");
				pos = m.Index + m.Length;
			}
			sb.Append(Enc(text.Substring(pos)));
			return sb.ToString();
		}

		/// <summary>
		/// "&amp;" is replaced first so the entities added later, such as "&amp;lt;", are not
		/// re-encoded to "&amp;amp;lt;".
		/// </summary>
		private static string Enc(string s) => s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
	}
}
