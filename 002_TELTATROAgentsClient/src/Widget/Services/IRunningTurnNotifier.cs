using System;

namespace TELTATRO.Agents.Client.Widget.Services
{
    /// <summary>
    /// A chat engine that learns mid-life of a turn that another engine instance started announces its arrival
    /// through RunningTurnAvailable.
    /// </summary>
    public interface IRunningTurnNotifier
    {
        /// <summary>Raised (possibly repeatedly) when a turn may be running in the bound conversation.</summary>
        event Action RunningTurnAvailable;
    }
}
