/*
 * Client-side remoting sink that writes the stored authentication key into the transport headers
 * of each request it processes, where BranovikServerSink checks it.
 */
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace dradaria.agent.framework.Communication.APC
{
	public class BranovikClientSink : BaseCustomSink
  {
  	public string AuthenticationKey;

  	public void SetAuthenticationKey(string key)
  	{
  		AuthenticationKey = key;
  	}

  	protected override void ProcessRequest(IMessage message, ITransportHeaders headers, ref Stream stream, ref object state)
    {
      headers["AuthenticationKey"] = AuthenticationKey;
    }
  }
}
