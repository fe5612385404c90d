using System;

namespace Sage.Core.Services.Telemetry
{
    public interface ITelemetryService
    {
        bool IsEnabled { get; }

        /// <summary>
        /// Records one call to an outside service.
        /// </summary>
        void TrackDependency(string type, string command, DateTimeOffset startTime, TimeSpan duration, bool success);
    }
}
