using System;
using System.Runtime.Serialization;


namespace dradaria.agent.framework.Threading
{
    /// <summary>
    /// Marked serializable with a deserialization constructor so the exception can cross
    /// serialization boundaries. The class is sealed, so no subclass can add state that this
    /// constructor would miss.
    /// </summary>
    [Serializable]
    public sealed class WorkItemCancelException : ApplicationException
    {
        // Zero-param ctor just calls base class
        public WorkItemCancelException() { }

        // Single-param ctor just calls base class passing same param
        public WorkItemCancelException(String message) : base(message) { }

        // Two-params ctor just calls base class passing same param
        public WorkItemCancelException(String message, Exception e) : base(message, e) { }

        // Deserialization ctor just calls base class passing same params
        public WorkItemCancelException(SerializationInfo si, StreamingContext sc) : base(si, sc) { }
    }

    /// <summary>
    /// Same pattern as WorkItemCancelException: serializable and sealed. Each constructor only
    /// forwards to ApplicationException.
    /// </summary>
    [Serializable]
    public sealed class WorkItemTimeoutException : ApplicationException
    {
        // Zero-param ctor just calls base class
        public WorkItemTimeoutException() { }

        // Single-param ctor just calls base class passing same param
        public WorkItemTimeoutException(String message) : base(message) { }

        // Two-params ctor just calls base class passing same param
        public WorkItemTimeoutException(String message, Exception e) : base(message, e) { }

        // Deserialization ctor just calls base class passing same params
        public WorkItemTimeoutException(SerializationInfo si, StreamingContext sc) : base(si, sc) { }
    }

    /// <summary>
    /// Same pattern as the other work-item exceptions, so callers can catch each kind separately by
    /// type.
    /// </summary>
    [Serializable]
    public sealed class WorkItemResultException : ApplicationException
    {
        // Zero-param ctor just calls base class
        public WorkItemResultException() { }

        // Single-param ctor just calls base class passing same param
        public WorkItemResultException(String message) : base(message) { }

        // Two-params ctor just calls base class passing same param
        public WorkItemResultException(String message, Exception e) : base(message, e) { }

        // Deserialization ctor just calls base class passing same params
        public WorkItemResultException(SerializationInfo si, StreamingContext sc) : base(si, sc) { }
    }
}
