namespace dradaria.agent.framework.serverproxy {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void SessionHello1CompletedEventHandler(object sender, SessionHello1CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void SystemIsConfigRequiredCompletedEventHandler(object sender, SystemIsConfigRequiredCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void DroneGetConfigCompletedEventHandler(object sender, DroneGetConfigCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void ApplianceConfigCompletedEventHandler(object sender, ApplianceConfigCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void ModuleUpdateCompletedEventHandler(object sender, ModuleUpdateCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void DroneUpdateCompletedEventHandler(object sender, DroneUpdateCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void ApplianceCheckConfig2CompletedEventHandler(object sender, ApplianceCheckConfig2CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void ApplianceGetConfig1CompletedEventHandler(object sender, ApplianceGetConfig1CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void DroneIsConfigRequiredCompletedEventHandler(object sender, DroneIsConfigRequiredCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void TaskSubmit1CompletedEventHandler(object sender, TaskSubmit1CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void InterfaceJobListCompletedEventHandler(object sender, InterfaceJobListCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void DiscoveryJobCountCompletedEventHandler(object sender, DiscoveryJobCountCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void DiscoveryJobListCompletedEventHandler(object sender, DiscoveryJobListCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void DiscoveryJobSubmitCompletedEventHandler(object sender, DiscoveryJobSubmitCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void RemoteExecutionTaskCountCompletedEventHandler(object sender, RemoteExecutionTaskCountCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void SessionHello2CompletedEventHandler(object sender, SessionHello2CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void InterfaceJobList1CompletedEventHandler(object sender, InterfaceJobList1CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void NetworkJobCountCompletedEventHandler(object sender, NetworkJobCountCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void NetworkJobListCompletedEventHandler(object sender, NetworkJobListCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void NetworkJobSubmitCompletedEventHandler(object sender, NetworkJobSubmitCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void AssetDiscoJobSubmit2CompletedEventHandler(object sender, AssetDiscoJobSubmit2CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void AssetDiscoJobSubmit1CompletedEventHandler(object sender, AssetDiscoJobSubmit1CompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void AssetDiscoJobListNewCompletedEventHandler(object sender, AssetDiscoJobListNewCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void InterfaceJobCountCompletedEventHandler(object sender, InterfaceJobCountCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void InterfaceJobSubmitCompletedEventHandler(object sender, InterfaceJobSubmitCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void ModuleCountCompletedEventHandler(object sender, ModuleCountCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void ModuleListCompletedEventHandler(object sender, ModuleListCompletedEventArgs e);
}
