/*
 * Empty event source registered under a fixed name and GUID; LogEtwService uses it as the target
 * for pen-and-touch log records.
 */
using System.Diagnostics.Tracing;

namespace LadybugCore.Services
{
    [EventSource(Name = "Microsoft.Surface.TouchAndPenFWs", Guid = "E15391F5-B643-4554-BE0A-BFECF3E5DB29")]
    public class PenAndTouchEventSource : EventSource
    {
    }
}
