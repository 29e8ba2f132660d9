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
