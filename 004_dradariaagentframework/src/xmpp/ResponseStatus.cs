/*
 * Lists response outcomes, from Completed through several Failed variants.
 */
namespace dradaria.agent.framework.xmpp
{
    public enum ResponseStatus
    {
        /// <summary>
        /// Completed is zero, so it is the default value of any unset ResponseStatus.
        /// </summary>
        Completed,
        CompletedWithError,
        NotCompleted,
        InProgress,
        Failed,
        FailedTerminated,
        FailedCrashed,
        Unknown
    }
}
