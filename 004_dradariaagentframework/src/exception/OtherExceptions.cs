/*
 * Declares the named exception types the agent uses to signal specific failure conditions, each
 * deriving from GenericException with the usual three constructors: none, a message, and a message
 * with an inner cause. None adds fields or behaviour, so code that catches them can tell the cases
 * apart only by their type and message text. Every type carries the Serializable attribute.
 */
using System;

namespace dradaria.agent.framework.exception {
    /// <summary>
    /// SerializableAttribute is not inherited, so each subclass must declare it again for its own
    /// instances to be serializable.
    /// </summary>
    [Serializable()]
    public class WaitForNextPollingException : GenericException {
        public WaitForNextPollingException() : base() { }
        public WaitForNextPollingException(String message) : base(message) {}
        /// <summary>
        /// Passing innerException keeps the underlying failure reachable through InnerException
        /// instead of losing it when rethrowing as this type.
        /// </summary>
        public WaitForNextPollingException(String message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable()]
    public class WMIAccessDenyException : GenericException {
        public WMIAccessDenyException() : base() { }
        public WMIAccessDenyException(String message) : base(message) { }
        public WMIAccessDenyException(String message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable()]
    public class WMIUnreachableException : GenericException {
        public WMIUnreachableException() : base() { }
        public WMIUnreachableException(String message) : base(message) { }
        public WMIUnreachableException(String message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable()]
    public class WMIRecipeMathLogicOpException : GenericException {
        public WMIRecipeMathLogicOpException() : base() { }
        public WMIRecipeMathLogicOpException(String message) : base(message) { }
        public WMIRecipeMathLogicOpException(String message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable()]
    public class WMINoInstanceFoundException : GenericException {
        public WMINoInstanceFoundException() : base() { }
        public WMINoInstanceFoundException(String message) : base(message) { }
        public WMINoInstanceFoundException(String message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Written without parentheses here; this is the same attribute as the other types'
    /// Serializable() form.
    /// </summary>
    [Serializable]
    public class WMINullPropertyValueException : GenericException {
        public WMINullPropertyValueException() : base() { }
        public WMINullPropertyValueException(String message) : base(message) { }
        public WMINullPropertyValueException(String message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable()]
    public class InstallNotStartedException : GenericException
    {
        /// <summary>
        /// Like the others, this type holds no extra data, so any detail about the condition must
        /// travel in the message string.
        /// </summary>
        public InstallNotStartedException() : base() { }
        public InstallNotStartedException(String message) : base(message) { }
        public InstallNotStartedException(String message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class COMExceptionSpecialHandlingRequired : GenericException
    {
        /// <summary>
        /// Its constructors forward straight to GenericException, so it differs from its siblings
        /// only by type.
        /// </summary>
        public COMExceptionSpecialHandlingRequired() : base() { }
        public COMExceptionSpecialHandlingRequired(String message) : base(message) { }
        public COMExceptionSpecialHandlingRequired(String message, Exception innerException) : base(message, innerException) { }
    }
}
