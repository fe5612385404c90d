using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Sage.Core.Services.Telemetry;

namespace Sage.Core.Microsoft.Graph.Telemetry
{
    public static class GraphTelemetryExtensions
    {
        /// <summary>
        /// Runs a Graph operation and reports its duration and outcome to the telemetry service.
        /// </summary>
        public static async Task<T> InvokeGraphOperationWithTelemetry<T>(this ITelemetryService telemetryService, string type, string command, Func<Task<T>> action)
        {
            var start = DateTimeOffset.UtcNow;
            var watch = Stopwatch.StartNew();
            var success = false;
            try
            {
                var result = await action().ConfigureAwait(false);
                success = true;
                return result;
            }
            finally
            {
                telemetryService.TrackDependency(type, command, start, watch.Elapsed, success);
            }
        }

        /// <summary>
        /// Runs the operation with telemetry when a service is given and enabled, else plainly.
        /// </summary>
        internal static Task<T> Invoke<T>(this ITelemetryService telemetryService, string type, string command, Func<Task<T>> action)
        {
            return telemetryService?.IsEnabled == true ? telemetryService.InvokeGraphOperationWithTelemetry(type, command, action) : action();
        }
    }
}
