/*
 * Four integer personality settings with fixed defaults; nothing here checks a range on them.
 */
namespace TELTATRO.Agents.Core;

public class AgentPersonality
{
    public int Agreeability { get; set; } = 50;
    public int Brevity { get; set; } = 50;
    public int Humor { get; set; } = 20;
    public int Assertiveness { get; set; } = 60;
}
