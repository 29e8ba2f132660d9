/*
 * Base for patch errors that carry a short code such as P501 alongside the message. There are two
 * concrete cases: failing to reach the patch management engine and failing to submit metadata.
 */
using System;
using System.Runtime.Serialization;

namespace dradaria.agent.framework.PatchManagement.Objects
{
    public abstract class PatchException : ApplicationException
    {
        public abstract string Code { get; }

        protected PatchException(string message) : base(message) { }
        protected PatchException(string message, Exception ex) : base(message, ex) { }

        /// <summary>
        /// Lets the runtime rebuild the exception from serialized data.
        /// </summary>
        protected PatchException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    public class CannotConnectToPmeException : PatchException
    {
        public override string Code => "P501";

        public CannotConnectToPmeException() : base("[P501] Cannot connect to Patch Management Engine (PME) on N-central Agent. Please check your firewall and AV configurations.") { }
    }

    public class MetadataSubmissionException : PatchException
    {
        public override string Code => "P502";

        /// <summary>
        /// Copies the inner exception's message into the text, and keeps the exception itself as
        /// InnerException.
        /// </summary>
        public MetadataSubmissionException(Exception ex) : base(string.Format("[P502] Couldn't submit patches, products, classifications metadata to N-central. Error message: {0}", ex.Message), ex) { }
    }
}
