/*
 * Plain settable record of a skill's ID, name, description and Default flag.
 */
namespace TELTATRO.Agents.Client.Widget.Models;

public class SkillInfo
{
    public string ID { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public bool Default { get; set; }
}
