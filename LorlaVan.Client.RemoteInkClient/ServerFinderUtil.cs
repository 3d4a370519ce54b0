using System;
using System.ServiceModel;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkClient
{
	internal class ServerFinderUtil
	{
		private ServerFinderUtil()
		{
		}

		public static EndpointAddress GetEndpointAddress(string serverName, ushort port)
		{
			EndpointAddress endpointAddress = null;

			// IPv6 literals must be wrapped in brackets in a URI, or the colons in the address
			// clash with the port separator.
			var hostFormatString = "net.tcp://{0}:{1}/RemoteInk";

			if (Uri.CheckHostName(serverName) == UriHostNameType.IPv6)
			{
				hostFormatString = "net.tcp://[{0}]:{1}/RemoteInk";
			}

			try
			{
				// The DNS identity is the server's name, so a server certificate must match the
				// host contacted.
				endpointAddress =
					new EndpointAddress(
						new Uri(string.Format(hostFormatString, serverName, port)),
						EndpointIdentity.CreateDnsIdentity(serverName));
			}
			catch (UriFormatException uEx)
			{
				// On a malformed name this returns null, which callers treat as not found.
				Logger.Instance.Log(String.Format("Unable to create endpointAddress for serverName {0}", serverName),
									uEx, MessageSeverity.Error);
			}

			return endpointAddress;
		}
	}
}
