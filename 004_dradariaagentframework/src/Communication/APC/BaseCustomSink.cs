using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace dradaria.agent.framework.Communication.APC
{
    /// <summary>
    /// A remoting channel sink that SinkHelper places after the binary formatter, on the client or
    /// the server side. Subclasses see each request in ProcessRequest before it goes on to the next
    /// sink (an exception there stops the call) and each response in ProcessResponse, with the state
    /// the request left.
    /// </summary>
    public abstract class BaseCustomSink : BaseChannelObjectWithProperties, IClientChannelSink, IServerChannelSink
    {
        private IClientChannelSink nextClientSink;
        private IServerChannelSink nextServerSink;

        public void SetNextSink(IClientChannelSink sink)
        {
            nextClientSink = sink;
        }

        public void SetNextSink(IServerChannelSink sink)
        {
            nextServerSink = sink;
        }

        protected virtual void ProcessRequest(IMessage message, ITransportHeaders headers, ref Stream stream, ref object state)
        {
        }

        protected virtual void ProcessResponse(IMessage message, ITransportHeaders headers, ref Stream stream, object state)
        {
        }

        IClientChannelSink IClientChannelSink.NextChannelSink
        {
            get { return nextClientSink; }
        }

        public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream,
            out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            object state = null;
            ProcessRequest(msg, requestHeaders, ref requestStream, ref state);
            nextClientSink.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);
            ProcessResponse(null, responseHeaders, ref responseStream, state);
        }

        public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            object state = null;
            ProcessRequest(msg, headers, ref stream, ref state);
            sinkStack.Push(this, state);
            nextClientSink.AsyncProcessRequest(sinkStack, msg, headers, stream);
        }

        public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
        {
            ProcessResponse(null, headers, ref stream, state);
            sinkStack.AsyncProcessResponse(headers, stream);
        }

        public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
        {
            return null;
        }

        IServerChannelSink IServerChannelSink.NextChannelSink
        {
            get { return nextServerSink; }
        }

        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders,
            Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            object state = null;
            ProcessRequest(requestMsg, requestHeaders, ref requestStream, ref state);
            sinkStack.Push(this, state);
            ServerProcessing processing = nextServerSink.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream,
                out responseMsg, out responseHeaders, out responseStream);
            if (processing == ServerProcessing.Complete)
            {
                sinkStack.Pop(this);
                ProcessResponse(responseMsg, responseHeaders, ref responseStream, state);
            }
            return processing;
        }

        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            ProcessResponse(msg, headers, ref stream, state);
            sinkStack.AsyncProcessResponse(msg, headers, stream);
        }

        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
        {
            return null;
        }
    }
}
