/*
 * Builds .NET Remoting sink-provider chains that place a caller-supplied BaseCustomSink right
 * after the binary formatter, on either the server or the client side. Each setup method creates a
 * formatter provider, walks its Next links to the tail and appends a private wrapper provider.
 * When the channel later asks the chain for sinks, the wrapper has the downstream provider build
 * its sink first, links that sink into the custom sink and hands back the same custom sink
 * instance.
 */
using System.Runtime.Remoting.Channels;
namespace dradaria.agent.framework.Communication.APC
{
	public static class SinkHelper
	{
		private class CustomServerSinkProvider : IServerChannelSinkProvider
		{
			/// <summary>
			/// Set through Next by whoever assembles the chain; CreateSink dereferences it, so it
			/// must be non-null by the time the channel builds its sinks.
			/// </summary>
			private IServerChannelSinkProvider nextProvider;
			private BaseCustomSink sink;
			public IServerChannelSinkProvider Next
			{
				get
				{
					return nextProvider;
				}
				set
				{
					nextProvider = value;
				}
			}
			/// <summary>
			/// Every call returns the single sink given to the constructor, re-pointed at the newly
			/// created downstream sink.
			/// </summary>
			public IServerChannelSink CreateSink(IChannelReceiver channel)
			{
				sink.SetNextSink(nextProvider.CreateSink(channel));
				return sink;
			}
			public void GetChannelData(IChannelDataStore channelData)
			{
			}
			public CustomServerSinkProvider(BaseCustomSink sink)
			{
				this.sink = sink;
			}
		}
		private class CustomClientSinkProvider : IClientChannelSinkProvider
		{
			private IClientChannelSinkProvider nextProvider;
			private BaseCustomSink sink;
			public IClientChannelSinkProvider Next
			{
				get
				{
					return nextProvider;
				}
				set
				{
					nextProvider = value;
				}
			}
			public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
			{
				sink.SetNextSink(nextProvider.CreateSink(channel, url, remoteChannelData));
				return sink;
			}
			public void GetChannelData(IChannelDataStore channelData)
			{
			}
			public CustomClientSinkProvider(BaseCustomSink sink)
			{
				this.sink = sink;
			}
		}
		public static BinaryServerFormatterSinkProvider SetupServerSink(BaseCustomSink sink)
		{
			BinaryServerFormatterSinkProvider binaryServerFormatterSinkProvider = new BinaryServerFormatterSinkProvider();
			CustomServerSinkProvider customServerSinkProvider = new CustomServerSinkProvider(sink);
			IServerChannelSinkProvider next = binaryServerFormatterSinkProvider;
			// Walks to the last provider so the custom provider lands after any providers already
			// linked behind the formatter; the head is returned because channels take the first
			// provider of a chain.
			while (true)
			{
				if (next.Next == null)
				{
					next.Next = customServerSinkProvider;
					break;
				}
				next = next.Next;
			}
			return binaryServerFormatterSinkProvider;
		}
		public static BinaryClientFormatterSinkProvider SetupClientSink(BaseCustomSink sink)
		{
			BinaryClientFormatterSinkProvider binaryClientFormatterSinkProvider = new BinaryClientFormatterSinkProvider();
			CustomClientSinkProvider customClientSinkProvider = new CustomClientSinkProvider(sink);
			IClientChannelSinkProvider next = binaryClientFormatterSinkProvider;
			while (true)
			{
				if (next.Next == null)
				{
					next.Next = customClientSinkProvider;
					break;
				}
				next = next.Next;
			}
			return binaryClientFormatterSinkProvider;
		}
		internal static bool SecureStringCompare(string a, string b)
		{
			return SecurityUtils.ConstantTimeStringEquals(a, b);
		}
	}
}
