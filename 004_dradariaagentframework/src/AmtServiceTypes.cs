using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

[Serializable]
[XmlType(Namespace = "http://schemas.intel.com/platform/client/Common/2006/01", IncludeInSchema = false)]
[GeneratedCode("wsdl", "2.0.50727.42")]
public enum ItemChoiceType
{
    HostName,
    IPv4Address,
    IPv6Address
}

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void ReadEventLogRecordsCompletedEventHandler(object sender, ReadEventLogRecordsCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void RemoveEventFilterCompletedEventHandler(object sender, RemoveEventFilterCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void SetAlertCommunityStringCompletedEventHandler(object sender, SetAlertCommunityStringCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void SetEventLogTimestampClockCompletedEventHandler(object sender, SetEventLogTimestampClockCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void SubscribeForAlertCompletedEventHandler(object sender, SubscribeForAlertCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void SubscribeForGeneralAlertCompletedEventHandler(object sender, SubscribeForGeneralAlertCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public delegate void UpdateEventFilterCompletedEventHandler(object sender, UpdateEventFilterCompletedEventArgs e);

[GeneratedCode("wsdl", "2.0.50727.42")]
public partial class ReadEventLogRecordsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal ReadEventLogRecordsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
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

[GeneratedCode("wsdl", "2.0.50727.42")]
public partial class RemoveEventFilterCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal RemoveEventFilterCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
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

[GeneratedCode("wsdl", "2.0.50727.42")]
public partial class SetAlertCommunityStringCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal SetAlertCommunityStringCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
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

[GeneratedCode("wsdl", "2.0.50727.42")]
public partial class SetEventLogTimestampClockCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal SetEventLogTimestampClockCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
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

[GeneratedCode("wsdl", "2.0.50727.42")]
public partial class SubscribeForAlertCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal SubscribeForAlertCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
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

[GeneratedCode("wsdl", "2.0.50727.42")]
public partial class SubscribeForGeneralAlertCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal SubscribeForGeneralAlertCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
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

[GeneratedCode("wsdl", "2.0.50727.42")]
public partial class UpdateEventFilterCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal UpdateEventFilterCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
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
