using System;

namespace AutomationManager.Common
{
    /// <summary>
    /// Thrown when a policy step cannot be read. ObjectType names the step's type for the message
    /// shown to the user; the inner exception keeps the cause.
    /// </summary>
    public class AutomationObjectNotSupportedException : Exception
    {
        public AutomationObjectNotSupportedException(string message, Exception innerException, string objectType)
            : base(message, innerException)
        {
            ObjectType = objectType;
        }

        public string ObjectType { get; private set; }
    }
}
