/*
 * Declares queuing raw telemetry bytes and logging named events with a typed payload.
 */
using LadybugCore.Model;

namespace LadybugCore.Interfaces
{
    public interface ITelemetryService
    {
        void QueueTelemetry(byte[] data);
        void LogTelemetry<T>(string event_name, T payload);
    }
}
