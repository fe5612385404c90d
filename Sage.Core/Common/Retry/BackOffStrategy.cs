namespace Sage.Core.Common.Retry
{
    /// <summary>
    /// How the wait between retries grows.
    /// </summary>
    public enum BackOffStrategy
    {
        ExponentialBackoff
    }
}
