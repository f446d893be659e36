// Stand-in for the Surface telemetry pipeline (SurfaceTelemetry, Microsoft.Diagnostics.Telemetry.Internal):
// a .NET EventSource that writes each event self-describing, so an EventListener receives it here.
using System;
using System.Diagnostics.Tracing;

namespace Microsoft.Diagnostics.Telemetry.Internal
{
    [Flags]
    public enum PartA_PrivTags : ulong
    {
        ProductAndServicePerformance = 0x0000000001000000,
    }
}

namespace SurfaceTelemetry
{
    using Microsoft.Diagnostics.Telemetry.Internal;

    public enum SurfaceTelemetryEventType
    {
        Optional,
    }

    public enum TelemetryPrivacyDataCategory
    {
        ClientDiagnosticData,
    }

    /// <summary>
    /// Base of the telemetry events' data: their privacy classification.
    /// </summary>
    [EventData]
    public class SurfaceEventData
    {
        public SurfaceEventData(SurfaceTelemetryEventType eventType, PartA_PrivTags privTags, TelemetryPrivacyDataCategory dataCategory)
        {
            EventType = eventType;
            PrivTags = privTags;
            DataCategory = dataCategory;
        }

        public SurfaceTelemetryEventType EventType { get; }
        public PartA_PrivTags PrivTags { get; }
        public TelemetryPrivacyDataCategory DataCategory { get; }
    }

    public class SurfaceTelemetryEventSource : EventSource
    {
        public SurfaceTelemetryEventSource(string eventSourceName)
            : base(eventSourceName, EventSourceSettings.EtwSelfDescribingEventFormat)
        {
        }

        [NonEvent]
        public void WriteEvent<T>(string eventName, EventSourceOptions options, T data)
        {
            Write(eventName, options, data);
        }
    }
}
