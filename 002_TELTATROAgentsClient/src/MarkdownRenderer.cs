using Markdig;

namespace TELTATRO.Agents.Client
{
	/// <summary>
	/// Markdig-backed renderer with advanced extensions (tables, task lists, fenced code, etc.)
	/// and raw HTML disabled so untrusted model output can't inject markup/scripts.
	/// </summary>
	public class MarkdownRenderer : IChatMarkdownRenderer
	{
		/// <summary>
		/// Built once and reused for every call.
		/// </summary>
		private readonly MarkdownPipeline _pipeline;

		public MarkdownRenderer()
		{
			// DisableHtml makes raw HTML in the source render as escaped text instead of passing
			// through.
			_pipeline = new MarkdownPipelineBuilder()
				.UseAdvancedExtensions()
				.DisableHtml()
				.Build();
		}

		public string ToHtml(string markdown)
		{
			// Empty or null input returns an empty string without calling Markdig.
			return string.IsNullOrEmpty(markdown) ? "" : Markdown.ToHtml(markdown, _pipeline);
		}
	}
}
