/*
 * Server-side remoting sink that admits a request only while fewer than MaxConnections are counted
 * and, unless Anonymous, only when its AuthenticationKey header matches the configured key.
 * ProcessRequest increments the shared count and ProcessResponse decrements it, both under the
 * same lock.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;



namespace dradaria.agent.framework.Communication.APC
{
	public class BranovikServerSink : BaseCustomSink
  {
  	/// <summary>
  	/// With the default of 5, a request that arrives while five are counted is rejected.
  	/// </summary>
  	public int MaxConnections = 5;
  	private int connectionCount;

  	public bool Anonymous;

  	public int ConenctionCount
  	{
  		get { return connectionCount; }
  	}

  	private object authenticationKeyLock = new object();
  	private string authenticationKey;
  	public string AuthenticationKey
  	{
  		get
  		{
        lock (authenticationKeyLock)
        {
          return authenticationKey;
        }
  		}
  		set
  		{
        lock (authenticationKeyLock)
        {
          authenticationKey = value;
        }
  		}
  	}

  	private object connectionCountLock = new object();

  	protected override void ProcessRequest(IMessage message, ITransportHeaders headers, ref Stream stream, ref object state)
    {
      lock (connectionCountLock)
      {
        if (connectionCount >= MaxConnections)
        {
          Console.WriteLine("Rejected connection");
          throw new ConnectionLimitReachedException("Too many connections");
        }

        if (!Anonymous)
        {//checks for authentication key
          string receivedKey = headers["AuthenticationKey"] as string;
          // The comparison is case-sensitive. A missing header gives null and fails, and an empty
          // or null server key rejects every non-anonymous request.
          if (string.Compare(receivedKey, AuthenticationKey, false) != 0 || String.IsNullOrEmpty(AuthenticationKey))
          {
            throw new RemotingException("Invalid authentication key");
          }
        }

        // The count goes up only after both checks pass, so rejected requests do not take a slot.
        connectionCount++;
      }
    }

    protected override void ProcessResponse(IMessage message, ITransportHeaders headers, ref Stream stream, object state)
    {
      lock (connectionCountLock)
      {
        connectionCount--;
      }
    }
  }
}
