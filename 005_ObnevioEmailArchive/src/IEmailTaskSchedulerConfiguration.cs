/*
 * Intervals in minutes for timed work: partial-message timeout, retry, compaction, clearing
 * sessions, and OAuth refresh and cleanup.
 */
namespace Obnevio.EmailArchive
{
    internal interface IEmailTaskSchedulerConfiguration
    {
        int PartialMessageReceiveTimeoutInMinutes { get; }
        int RetryIntervalInMinutes { get; }
        int CompactIntervalInMinutes { get; }
        int ClearSessionIntervalInMinutes { get; }
        int OAuthRefreshIntervalInMinutes { get; }
        int OAuthCleanupIntervalInMinutes { get; }
    }
}
