/*
 * Defines the three kinds of resource a client-side download can name: Regular, SIS and Agent.
 */
using dradaria.agent.framework.Communication.DataStructures;
using System.Xml.XPath;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;


namespace dradaria.agent.framework.Communication.APC.ClientSide
{
    public enum DownloadResource
    {
        Regular,
        SIS,
        Agent
    }

  
}
