using System;

namespace dradaria.agent.framework.exception {
    /// <summary>
    /// Base of the agent's own exceptions; it adds nothing to Exception, so callers tell the
    /// subclasses apart by type.
    /// </summary>
    [Serializable()]
    public class GenericException : Exception {
        public GenericException() : base() { }
        public GenericException(String message) : base(message) { }
        public GenericException(String message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// A task or command parameter has a value that cannot be used.
    /// </summary>
    [Serializable()]
    public class InvalidParameterException : GenericException {
        public InvalidParameterException(String message) : base(message) { }
    }

    /// <summary>
    /// A required task or command parameter is absent.
    /// </summary>
    [Serializable()]
    public class MissingParameterException : GenericException {
        public MissingParameterException(String message) : base(message) { }
    }
}
