namespace dradaria.agent.framework.serverproxy
{
    [System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.42")]
    public delegate void AgentInstallerCheck1CompletedEventHandler(object sender, AgentInstallerCheck1CompletedEventArgs e); 
}
