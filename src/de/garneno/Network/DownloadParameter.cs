/*
 * Holds download timeouts used by Downloader; the stall timeout is 10 seconds when LoadDB forces
 * an internet connection, otherwise 1 second.
 */
using de.garneno.EB.DB;
using UnityEngine;

namespace de.garneno.Network
{
	public static class DownloadParameter
	{
		/// <summary>
		/// The initializer reads LoadDB.ForcedInternetConnection only once, when the type is first
		/// initialized, so later changes to that flag do not change the timeout.
		/// </summary>
		private static float _timeout = LoadDB.ForcedInternetConnection ? 10f : 1f;
		private static float _serverProcessingTimeout = 180;

		public static float timeout
		{
			get
			{
				return _timeout;
			}
			private set
			{
				_timeout = value;
			}
		}

		public static float serverProcessingTimeout
		{
			get
			{
				return _serverProcessingTimeout;
			}
			private set
			{
				_serverProcessingTimeout = value;
			}
		}
	}
}
