/*
 * Contract for a named job whose Run returns a JobResult and honours cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace TELTATRO.Agents.Core;

public interface IJob
{
    string Name { get; }
    Task<JobResult> Run(CancellationToken ct);
}
