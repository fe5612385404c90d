using System;
using System.Collections.Generic;
using System.Net;
using Sage.Core.Common.Retry;

namespace Sage.Core.Microsoft.Graph.Client
{
    /// <summary>
    /// When and after how long a failed Graph request is sent again: on 429 and 5xx, and on the
    /// status codes given. A Retry-After from the server sets the wait; otherwise it doubles from
    /// 500 ms, up to a maximum.
    /// </summary>
    public class GraphRetryStrategy
    {
        private const int DefaultMaxRetries = 5;
        private const int DefaultMaxBackoffSeconds = 30;
        private static readonly TimeSpan DeltaBackoff = TimeSpan.FromMilliseconds(500);

        private readonly int _maxRetries;
        private readonly TimeSpan _maxBackoff;
        private readonly HashSet<int> _retryStatusCodes;

        public GraphRetryStrategy()
            : this(BackOffStrategy.ExponentialBackoff, DefaultMaxRetries, DefaultMaxBackoffSeconds, new int[0])
        {
        }

        /// <param name="backOffStrategy">how the wait grows</param>
        /// <param name="maxRetries">retries after the first attempt</param>
        /// <param name="maxBackoffSeconds">longest wait between two attempts</param>
        /// <param name="retryStatusCodes">status codes retried besides 429 and 5xx</param>
        public GraphRetryStrategy(BackOffStrategy backOffStrategy, int maxRetries, int maxBackoffSeconds, int[] retryStatusCodes)
        {
            _maxRetries = maxRetries;
            _maxBackoff = TimeSpan.FromSeconds(maxBackoffSeconds);
            _retryStatusCodes = new HashSet<int>(retryStatusCodes ?? new int[0]);
        }

        internal bool ShouldRetry(HttpStatusCode statusCode, int attempt, TimeSpan? retryAfter, out TimeSpan delay)
        {
            var code = (int)statusCode;
            delay = TimeSpan.Zero;
            if (attempt >= _maxRetries || !(code == 429 || code >= 500 || _retryStatusCodes.Contains(code)))
            {
                return false;
            }

            if (retryAfter.HasValue)
            {
                delay = retryAfter.Value > TimeSpan.Zero ? retryAfter.Value : TimeSpan.Zero;
                return true;
            }

            delay = TimeSpan.FromTicks(Math.Min(DeltaBackoff.Ticks << Math.Min(attempt, 20), _maxBackoff.Ticks));
            return true;
        }
    }
}
