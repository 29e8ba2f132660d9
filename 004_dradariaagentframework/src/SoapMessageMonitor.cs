/*
 * Hooks into ASP.NET SOAP extension processing so that each web method marked with
 * AgentSoapMonitorAttribute is recorded. GetInitializer hands the method's LogicalMethodInfo to
 * Initialize, which stores it on the extension instance. ProcessMessage gathers in-parameter
 * values at BeforeSerialize, then out-parameter values and the return value at AfterDeserialize.
 * At that point it passes itself to MessagesManager.AddMessage, which reads those values through
 * the public properties. Methods rejected by DoProcessMessage are skipped before any stage is
 * examined.
 */
using System;
using System.Reflection;
using System.Web.Services.Protocols;

namespace dradaria.agent.framework
{
    [AttributeUsage(AttributeTargets.Method)]
    public class AgentSoapMonitorAttribute : System.Web.Services.Protocols.SoapExtensionAttribute
    {
        ///////////////////////////////////////////////////////////////////////
        public override System.Type ExtensionType
        {
            get { return typeof(SoapMessageMonitor); }
        }

        ///////////////////////////////////////////////////////////////////////
        public override int Priority
        {
            // Priority is fixed at 1; assigned values are ignored.
            get { return 1; }
            set { }
        }
    }

    /// <summary>
    /// The SoapMessageMonitor intercepts the SOAP messages comming in an 
    /// out the agent
    /// </summary>
    internal class SoapMessageMonitor : SoapExtension
    {
        ///////////////////////////////////////////////////////////////////////
        public override object GetInitializer(LogicalMethodInfo methodInfo,
                                     SoapExtensionAttribute attribute)
        {
            // The returned LogicalMethodInfo comes back to Initialize as its initializer, giving
            // each extension instance the metadata of the method it monitors.
            return methodInfo;
        }
        ///////////////////////////////////////////////////////////////////////
        public override object GetInitializer(Type serviceType)
        {
            // Registration by type gives a null initializer and leaves _MethodInfo null; method
            // info arrives only through the attribute path.
            return null;
        }
        ///////////////////////////////////////////////////////////////////////
        public override void Initialize(object initializer)
        {
            _MethodInfo = (LogicalMethodInfo)initializer;
        }


        ///////////////////////////////////////////////////////////////////////
        // This is the core functionality.
        // The SoapMessage is processed in this function.  
        ///////////////////////////////////////////////////////////////////////
        public override void ProcessMessage(SoapMessage message)
        {
            if (!MessagesManager.Instance.Settings.DoProcessMessage(_MethodInfo.Name))
            {
                return;
            }
            SoapMessageStage stage = message.Stage;

            try
            {
                // Only these two stages are handled; BeforeDeserialize and AfterSerialize pass
                // through untouched.
                switch (stage)
                {
                    case SoapMessageStage.BeforeSerialize:
                        _InParamsInfo = _MethodInfo.InParameters;
                        // Each value is stored at its parameter's Position, in an array sized by
                        // the count of in-parameters.
                        _InParamsValues = new object[_InParamsInfo.Length];
                        foreach (ParameterInfo param in _InParamsInfo)
                        {
                            _InParamsValues[param.Position] = message.GetInParameterValue(param.Position);
                        }
                        break;
                    case SoapMessageStage.AfterDeserialize:
                        _OutParamsInfo = _MethodInfo.OutParameters;
                        _OutParamsValues = new Object[_OutParamsInfo.Length];
                        for (int i = 0; i < _OutParamsInfo.Length; i++)
                        {
                            _OutParamsValues[i] = message.GetOutParameterValue(i);
                        }
                        _returnValue = message.GetReturnValue();
                        // A failure while saving is caught here, so message processing finishes;
                        // the outer catch likewise absorbs errors from reading the parameter
                        // values.
                        try
                        {
                            MessagesManager.Instance.AddMessage(this);
                        }
                        catch
                        { }

                        break;
                }
            }
            catch
            {
            }
        }

        LogicalMethodInfo _MethodInfo = null;
        public LogicalMethodInfo MessageMethodInfo
        {
            get { return _MethodInfo; }
        }

        public ParameterInfo[] ParametersInfo
        {
            get { return _MethodInfo.Parameters; }
        }

        ///////////////////////////////////////////////////////////////////////
        private ParameterInfo[] _InParamsInfo = null;
        private ParameterInfo[] _OutParamsInfo = null;

        object _returnValue;

        public object[] InParamsValues
        {
            get { return _InParamsValues; }
        }

        public object[] OutParamsValues
        {
            get { return _OutParamsValues; }
        }

        public object ReturnValue
        {
            get { return _returnValue; }
        }

        object[] _InParamsValues = null;
        object[] _OutParamsValues = null;
    }
}
