using Bunit;
using TELTATRO.Agents.Client.Widget;

namespace TELTATRO.Agents.Client.Tests;

public class WidgetSmokeTests
{
	[Fact]
	public async Task Harness_streams_a_reply_into_the_panel()
	{
		var api = new FakeAgentsApi().Stream($"POST api/agents/{WidgetHarness.Agent}/chat/stream",
			"""{"type":"text","text":"Hel"}""", """{"type":"text","text":"lo"}""",
			$$"""{"type":"done","conversationId":"{{WidgetHarness.ConversationID}}"}""");
		using var ctx = WidgetHarness.Context(api);
		var cut = ctx.Render<ChatPanelView>(p => p.Add(x => x.Mode, ChatPanelMode.FullPage));

		await cut.InvokeAsync(() => cut.Instance.Send("hi there"));

		cut.WaitForAssertion(() => Assert.Contains("Hello", cut.Find(".b3chat-msg.assistant").TextContent));
	}
}
