/*
 * Exception types for download failures; Downloader throws the subtypes and catches
 * NetworkException as their base to record or report missing URLs, stalled transfers, unresolved
 * hosts and all other errors.
 */
using System;

namespace de.garneno.Network
{
	public class NetworkException : Exception
	{
		public NetworkException(string message) : base(message) { }
	}

	public class URLNotFoundException : NetworkException
    {
		public URLNotFoundException(string message) : base(message) { }
	}

	public class NetworkTimeoutException : NetworkException
	{ 
		public NetworkTimeoutException(string message) : base(message) { }
	}
	
	public class NoNetworkException : NetworkException
	{
		public NoNetworkException(string message) : base(message) { }
	}

	public class UnknownNetworkException : NetworkException
	{
		public UnknownNetworkException(string message) : base(message) { }
	}
}
