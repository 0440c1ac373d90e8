/*
 * Tests for application-code validation, the ChatMessage factory helpers, ChatResponse.TextOnly
 * and the JobResult factories. Each test builds values directly and checks their fields.
 */
using TELTATRO.Agents.Core;
using TELTATRO.Agents.Core.MultiTenancy;

namespace TELTATRO.Agents.Core.Tests;

public class MessageTests
{
	/// <summary>
	/// Lower case with an underscore passes. Upper case with a hyphen, empty and null all fail.
	/// </summary>
	[Theory]
	[InlineData("hr_app", true)]
	[InlineData("HR-App", false)]
	[InlineData("", false)]
	[InlineData(null, false)]
	public void ApplicationCodeIsValid(string? code, bool valid)
		=> Assert.Equal(valid, ApplicationCode.IsValid(code!));

	[Fact]
	public void ApplicationCodeValidateReturnsTheCodeOrThrowsNamingIt()
	{
		Assert.Equal("hr_app", ApplicationCode.Validate("hr_app", "code"));
		// Validate returns the code unchanged on success. On null it throws with the given
		// parameter name and quotes the value as '<null>'.
		var ex = Assert.Throws<ArgumentException>(() => ApplicationCode.Validate(null!, "code"));
		Assert.Equal("code", ex.ParamName);
		Assert.Contains("(got: '<null>')", ex.Message);
	}

	[Fact]
	public void ChatMessageHelpersPutAttachmentsAheadOfTheText()
	{
		var image = new ChatContent { Type = "image", MediaType = "image/png", Data = "aW1n" };

		var user = ChatMessage.UserText("hi");
		var withFiles = ChatMessage.UserWithAttachments("look", new[] { image });
		var reply = ChatMessage.AssistantText("ok");

		Assert.Equal(("user", "text", "hi"), (user.Role, user.Content.Single().Type, user.Content.Single().Text));
		Assert.Equal("user", withFiles.Role);
		// The very same attachment instance comes first, and the text block follows it.
		Assert.Same(image, withFiles.Content[0]);
		Assert.Equal(("text", "look"), (withFiles.Content[1].Type, withFiles.Content[1].Text));
		Assert.Equal(("assistant", "ok"), (reply.Role, reply.Content.Single().Text));
	}

	[Fact]
	public void TextOnlyJoinsTheTextBlocksAlone()
	{
		// Mixed blocks show that only text-type blocks count. A null text adds nothing and no
		// separator is inserted.
		var response = new ChatResponse { Content =
		{
			new ChatContent { Type = "thinking", Text = "hmm" },
			new ChatContent { Type = "text", Text = "Hello, " },
			new ChatContent { Type = "tool_use", ToolName = "search" },
			new ChatContent { Type = "text", Text = null },
			new ChatContent { Type = "text", Text = "world" },
		} };

		Assert.Equal("Hello, world", response.TextOnly);
	}

	[Fact]
	public void JobResultOkAndFail()
	{
		var ok = JobResult.Ok("done", "{}");
		var fail = JobResult.Fail("boom");

		Assert.Equal((true, "done", "{}"), (ok.Success, ok.Message, ok.OutputJson));
		// Fail leaves OutputJson null.
		Assert.Equal((false, "boom", (string?)null), (fail.Success, fail.Message, fail.OutputJson));
	}
}
