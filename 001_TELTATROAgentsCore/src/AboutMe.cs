/*
 * Exposes the assembly that contains AboutMe, found through its type info.
 */
using System.Reflection;

namespace TELTATRO.Agents.Core;

public static class AboutMe
{
    public static Assembly Assembly => typeof(AboutMe).GetTypeInfo().Assembly;
}
