namespace dradaria.agent.framework.amt
{
    [System.ComponentModel.DesignerCategory("code")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.42")]
    public class AgentWatchdogShutdownCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        internal AgentWatchdogShutdownCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public uint Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
    }
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.42")]
    public class AgentWatchdogHeartbeatCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        internal AgentWatchdogHeartbeatCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public uint Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return ((uint)(this.results[0]));
            }
        }
    }
}
