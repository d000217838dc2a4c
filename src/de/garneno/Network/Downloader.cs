/*
 * A Unity component that queues URL-to-file downloads and runs at most maxDownloads of them at
 * once as WWW coroutines, tracking progress per file path and failures per URL. QueueDownloadFile
 * adds entries, Update starts one per frame (high-priority first, and stops a normal download to
 * make room for one), and DownloadFile moves its entry from queued to active, writes the file and
 * clears its bookkeeping. When a transfer stalls or fails and LoadDB forces an internet
 * connection, the static ConnectionLost flag is set, a warning is shown and
 * RegainNetworkConnection polls connectionTestUrl until it answers. Reestablishing the connection
 * rebuilds every tracking collection, discarding earlier queue, progress and exception entries.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using de.garneno.EB.Universal.UI;
using de.garneno.EB.DB;

namespace de.garneno.Network
{
	public class Downloader : MonoBehaviour
	{
		#region Events

		/// <summary>
		/// Raised by OnLostConnection and OnReestablishedConnection; this component also subscribes
		/// to ReestablishedConnection itself while enabled.
		/// </summary>
		public event LostNetworkConnection LostConnection;
		public event ReestablishedNetworkConnection ReestablishedConnection;

		#endregion

		#region Properties

		/// <summary>
		/// Static, so it is shared by every Downloader; while it is true, Update starts no
		/// downloads.
		/// </summary>
		public static bool ConnectionLost { get; private set; }
		/// <summary>
		/// Keyed by target file path; holds bytes received so far, 0 when queued and -1 after a
		/// failure.
		/// </summary>
		public Dictionary<string, float> downloadsByteProgress { get; private set; }
		/// <summary>
		/// Keyed by target file path; holds WWW progress from 0 to 1, 0 when queued and -1 after a
		/// failure.
		/// </summary>
		public Dictionary<string, float> downloadsRelProgress { get; private set; }
		/// <summary>
		/// Keyed by URL; its count is what maxDownloads limits in Update.
		/// </summary>
		public Dictionary<string, Coroutine> activeDownloadRoutines { get; private set; }
		/// <summary>
		/// Keyed by URL; keeps the last NetworkException for that URL, and entries are cleared only
		/// when the collections are rebuilt.
		/// </summary>
		public Dictionary<string, NetworkException> downloadExceptions { get; private set; }
		/// <summary>
		/// Maps URL to target path for downloads that have not started yet.
		/// </summary>
		public Dictionary<string, string> queuedDownloads { get; private set; }


		#endregion

		#region Members 

		/// <summary>
		/// Upper bound both for running coroutines and for running high-priority downloads.
		/// </summary>
		public int maxDownloads = 5;
		public string username;
		public string password;
		public string connectionTestUrl = "https://google.de";

		#endregion

		#region Privates

		private int byteCount = 150000;
		/// <summary>
		/// Maps URL to target path for running downloads; used to requeue a stopped download and to
		/// answer progress queries by path.
		/// </summary>
		private Dictionary<string, string> activeDownloads;
		/// <summary>
		/// High-priority URLs still waiting, in the order they were queued; index 0 starts next.
		/// </summary>
		private List<string> prioDownloads;
		/// <summary>
		/// High-priority URLs that are running; Update never stops these to make room.
		/// </summary>
		private List<string> runningPrioDownloads;
		private NetworkConnectionWarning networkConnectionWarning;
		/// <summary>
		/// Guards that keep at most one connection test and one regain loop running at a time.
		/// </summary>
		private bool testingConnection, regainingConnection;

		#endregion


		#region Unity Events

		/// <summary>
		/// Runs before OnEnable and the first Update, so the collections exist before they are
		/// read.
		/// </summary>
		void Awake()
		{
			InitDownloaderArguments();
		}

		void OnEnable()
		{
			ReestablishedConnection += Downloader_ReestablishedConnection;
		}

		private void Downloader_ReestablishedConnection(object sender)
		{
			InitDownloaderArguments();
		}

		void OnDisable()
		{
			ReestablishedConnection -= Downloader_ReestablishedConnection;
		}

		/// <summary>
		/// Rebuilds every collection from scratch; coroutines still running then work on the new,
		/// empty collections.
		/// </summary>
		void InitDownloaderArguments()
		{
			prioDownloads = new List<string>();
			runningPrioDownloads = new List<string>();

			queuedDownloads = new Dictionary<string, string>();
			downloadExceptions = new Dictionary<string, NetworkException>();
			downloadsByteProgress = new Dictionary<string, float>();
			downloadsRelProgress = new Dictionary<string, float>();
			activeDownloads = new Dictionary<string, string>();
			activeDownloadRoutines = new Dictionary<string, Coroutine>();

			networkConnectionWarning = GameObject.FindObjectOfType<NetworkConnectionWarning>();
		}

		/// <summary>
		/// Starts at most one download per frame.
		/// </summary>
		void Update()
		{
			if (!ConnectionLost)
			{
				if (activeDownloadRoutines.Count < maxDownloads && queuedDownloads.Count > 0)
				{
					if(prioDownloads.Count > 0)
					{
						// StartCoroutine runs DownloadFile up to its first yield, which already
						// removes the URL from queuedDownloads and adds it to activeDownloads.
						activeDownloadRoutines[prioDownloads[0]] = StartCoroutine(DownloadFile(prioDownloads[0], queuedDownloads[prioDownloads[0]]));
						runningPrioDownloads.Add(prioDownloads[0]);
						prioDownloads.Remove(prioDownloads[0]);
					} else {
						// Takes whichever entry the dictionary enumerates first; the break is
						// required because the started coroutine has already removed that entry,
						// and continuing the enumeration would throw.
						foreach (KeyValuePair<string, string> downloadItem in queuedDownloads)
						{
							activeDownloadRoutines[downloadItem.Key] = StartCoroutine(DownloadFile(downloadItem.Key, downloadItem.Value));
							break;
						}
					}
				}
				else if(prioDownloads.Count > 0 && runningPrioDownloads.Count < maxDownloads){
					// All slots are full but a priority URL waits: the first running non-priority
					// download is stopped. For example, with maxDownloads 5 and five normal
					// downloads running, one is stopped and requeued and the priority one takes
					// its slot, so the count stays at 5.
					foreach (KeyValuePair<string, Coroutine> downloadRoutine in activeDownloadRoutines)
					{
						if (!runningPrioDownloads.Contains(downloadRoutine.Key))
						{
							StopCoroutine(downloadRoutine.Value);
							// The stopped download frees its slot, goes back into the queue and
							// later restarts from zero.
							activeDownloadRoutines.Remove(downloadRoutine.Key);
							// Has to come after the removal from activeDownloadRoutines, because
							// QueueDownloadFile ignores URLs still listed there; it also resets
							// that path's progress to 0 and requeues it without priority.
							QueueDownloadFile(downloadRoutine.Key, activeDownloads[downloadRoutine.Key]);
							activeDownloads.Remove(downloadRoutine.Key);
							activeDownloadRoutines[prioDownloads[0]] = StartCoroutine(DownloadFile(prioDownloads[0], queuedDownloads[prioDownloads[0]]));
							runningPrioDownloads.Add(prioDownloads[0]);
							prioDownloads.Remove(prioDownloads[0]);
							// Leaves the loop at once, since the dictionary being enumerated was
							// just modified.
							break;
						}
					}
				}
			}
		}

		#endregion

		#region temporary

		public void Includes()
		{
			System.Net.Configuration.MailSettingsSectionGroup t1 = new System.Net.Configuration.MailSettingsSectionGroup();
			System.Net.Configuration.SmtpSection t2 = new System.Net.Configuration.SmtpSection();
			System.Net.Configuration.SmtpNetworkElement t3 = new System.Net.Configuration.SmtpNetworkElement();
			System.Net.Configuration.AuthenticationModulesSection t4 = new System.Net.Configuration.AuthenticationModulesSection();
			System.Net.Configuration.AuthenticationModuleElementCollection t5 = new System.Net.Configuration.AuthenticationModuleElementCollection();
		}

		#endregion

		#region LoadileFromServer

		/// <summary>
		/// Returns the tracked relative progress while a download for this path is running;
		/// otherwise 1 if a file already exists at the path, else 0. A queued or failed download
		/// therefore reads as 0, or as 1 when an older file is present.
		/// </summary>
		public float GetProgressOfDownload(string filePath)
		{
			var activeDownloadUrl = activeDownloads.FirstOrDefault(x => x.Value == filePath).Key;

			if (activeDownloadUrl != null)
			{
				return downloadsRelProgress[filePath];
			}

			if (File.Exists(filePath)) return 1;

			return 0;
		}

		/// <summary>
		/// Acts only on the first loss: later calls while ConnectionLost is true do nothing, so the
		/// warning and the regain loop start once.
		/// </summary>
		protected virtual void OnLostConnection(LostConnectionEventArgs e)
		{
			if (!ConnectionLost)
			{
				Debug.Log("OnLostConnection");
				ConnectionLost = true;
				networkConnectionWarning.Activate();
				StartCoroutine(RegainNetworkConnection());
				if (LostConnection != null)
					LostConnection(this, e);
			}
		}

		/// <summary>
		/// Raising ReestablishedConnection also reaches this component's own handler, which
		/// rebuilds all download state.
		/// </summary>
		protected virtual void OnReestablishedConnection()
		{
			ConnectionLost = false;
			networkConnectionWarning.Hide();
			if (ReestablishedConnection != null)
				ReestablishedConnection(this);
		}

		/// <summary>
		/// Ignores a URL that is already queued or running, so a repeated call cannot raise an
		/// existing entry to high priority.
		/// </summary>
		public void QueueDownloadFile(string url, string filePath, bool prioHigh = false)
		{
			if (!queuedDownloads.ContainsKey(url) && !activeDownloadRoutines.ContainsKey(url))
			{
				UnityEngine.Debug.Log("Queued Download: " + url + " to " + filePath);

				queuedDownloads[url] = filePath;
				downloadsByteProgress[filePath] = 0;
				downloadsRelProgress[filePath] = 0;
				if (prioHigh)
				{
					prioDownloads.Add(url);
				}
			}
		}

		/// <summary>
		/// Ends in one of three ways: the file is written, a NetworkException is recorded in
		/// downloadExceptions, or any other exception is rethrown after the bookkeeping is cleared.
		/// </summary>
		public IEnumerator DownloadFile(string url, string filePath)
		{
			// This runs synchronously inside StartCoroutine, before the first frame yield.
			activeDownloads[url] = filePath;
			queuedDownloads.Remove(url);

			var www = new WWW(url);

			// The timer resets whenever progress changes, so the timeout measures time without
			// progress rather than total time; with a 1-second timeout, progress stuck at 0.4 for
			// one second ends the transfer.
			var lastDownloadProgressTime = Time.realtimeSinceStartup;
			var lastProgress = 0f;

			var timeOut = false;

			while (!www.isDone)
			{
				try
				{
					// A value of 1 is not stored here; it is written only once the file has been
					// saved.
					if (www.progress != 1)
					{
						downloadsRelProgress[filePath] = www.progress;
					}

					downloadsByteProgress[filePath] = www.bytesDownloaded;

					if (lastProgress != www.progress)
					{
						lastDownloadProgressTime = Time.realtimeSinceStartup;
						lastProgress = www.progress;
					}
					var passedTime = Time.realtimeSinceStartup - lastDownloadProgressTime;

					if (passedTime >= DownloadParameter.timeout)
					{

						// Thrown only to reach the catch below, which marks the timeout and leaves
						// the loop.
						throw new NetworkTimeoutException("Download from '" + url + "' for filepath '" + filePath + "' timed out.");
					}

					if (www.progress == 1)
					{
						break;
					}
				}
				catch (NetworkTimeoutException e)
				{
					timeOut = true;
					Debug.Log("9.01.: TimedOut");
					// Without a forced connection a timeout is not reported as a lost connection;
					// the download simply fails.
					if (LoadDB.ForcedInternetConnection)
					{
						Debug.LogError(e.Message);
						OnLostConnection(new LostConnectionEventArgs(e));
					}
					break;
				}


				yield return null;
			}

			// Reached after a progress of 1 ends the first loop early; waits until the request is
			// actually done unless it timed out.
			while (!www.isDone && !timeOut)
			{
				yield return null;
			}

			try
			{
				// On success any existing file is replaced and missing directories are created
				// first.
				if (string.IsNullOrEmpty(www.error) && !timeOut)
				{
					downloadsRelProgress[filePath] = www.progress;
					downloadsByteProgress[filePath] = www.bytesDownloaded;

					Directory.CreateDirectory(Path.GetDirectoryName(filePath));
					if (File.Exists(filePath))
					{
						File.Delete(filePath);
					}
					File.WriteAllBytes(filePath, www.bytes);

				}
				else
				{
					// A timeout also arrives here; when the error text is empty it falls to the
					// last branch and is recorded as an UnknownNetworkException.
					Debug.Log("9.01.: Set progress to -1");
					downloadsRelProgress[filePath] = -1f;
					downloadsByteProgress[filePath] = -1f;
					// The error text must match these strings exactly to choose the more specific
					// exception.
					if (www.error == "404 Not Found")
					{
						throw new URLNotFoundException(www.error + "\nurl: '" + url + "' was not found!");
					}
					else if (www.error == "Cannot resolve destination host")
					{
						throw new NoNetworkException("There seems to be no network connection.\nurl:'" + url + "' could not be downloaded.");
					}
					else
					{
						throw new UnknownNetworkException("Unknown Network error '" + www.error + "' on url '" + url + "'");
					}
				}

				// Successful downloads release their slot and bookkeeping here; the catch below
				// does the same for failures.
				if (runningPrioDownloads.Contains(url))
				{
					runningPrioDownloads.Remove(url);
				}
				activeDownloads.Remove(url);
				activeDownloadRoutines.Remove(url);
			}
			catch (System.Exception e)
			{
				if (runningPrioDownloads.Contains(url))
				{
					runningPrioDownloads.Remove(url);
				}
				activeDownloads.Remove(url);
				activeDownloadRoutines.Remove(url);
				// Exceptions that are not NetworkException, for example file write errors, are
				// rethrown and end the coroutine.
				if (e is NetworkException)
				{
					downloadExceptions[url] = (NetworkException)e;
					if (e is URLNotFoundException)
					{
						Debug.Log("url '" + url + "' not found\n" + e.Message);
					}
					else if (e is NoNetworkException)
					{
						Debug.Log("no network connetion");
						LostConnectionEventArgs ex = new LostConnectionEventArgs((NetworkException)e);
						if (LoadDB.ForcedInternetConnection)
						{
							OnLostConnection(ex);
						}
					}
					else if (e is UnknownNetworkException)
					{
						Debug.Log("unknown connection: " + url);
						LostConnectionEventArgs ex = new LostConnectionEventArgs((NetworkException)e);
						if (LoadDB.ForcedInternetConnection)
						{
							OnLostConnection(ex);
						}
					}
				}
				else
				{
					throw e;
				}
			}
			// Disposing stops a timed-out request that is still transferring.
			www.Dispose();
		}

		/// <summary>
		/// A call while a test is already running is ignored.
		/// </summary>
		public void TestInternetConnection()
		{
			if (!testingConnection)
			{
				StartCoroutine(_TestInternetConnection());
			}
		}

		/// <summary>
		/// Uses the same stall timer as DownloadFile; a failure sets ConnectionLost directly and
		/// starts the regain loop without showing the warning or raising LostConnection, and a
		/// success changes nothing.
		/// </summary>
		private IEnumerator _TestInternetConnection()
		{
			testingConnection = true;
			string url = connectionTestUrl;
			WWW www = new WWW(url);

			var lastDownloadProgressTime = Time.realtimeSinceStartup;
			var lastProgress = 0f;
			var timedOut = false;

			while (!www.isDone)
			{
				if (lastProgress != www.progress)
				{
					lastDownloadProgressTime = Time.realtimeSinceStartup;
					lastProgress = www.progress;
				}
				var passedTime = Time.realtimeSinceStartup - lastDownloadProgressTime;
				if (passedTime >= DownloadParameter.timeout)
				{
					timedOut = true;
					break;
				}

				if (www.progress == 1)
				{
					break;
				}

				yield return null;
			}

			try
			{
				if (timedOut || !string.IsNullOrEmpty(www.error))
				{
					ConnectionLost = true;
					if (timedOut)
					{
						throw new NetworkTimeoutException("Download from '" + url + "' timed out.");
					}
					else if (www.error == "404 Not Found")
					{
						throw new URLNotFoundException(www.error + "\nurl: '" + url + "' was not found!");
					}
					else if (www.error == "Cannot resolve destination host")
					{
						throw new NoNetworkException("There seems to be no network connection.\nurl:'" + url + "' could not be downloaded.");
					}
					else
					{
						throw new UnknownNetworkException("Unknown Network error '" + www.error + "' on url '" + url + "'");
					}
				}
			}
			catch (NetworkException e)
			{
				Debug.LogError("No Server Connection.\n" + e.Message);
				// RegainNetworkConnection returns at once if a regain loop is already running.
				StartCoroutine(RegainNetworkConnection());
			}
			testingConnection = false;
		}



		#endregion

		/// <summary>
		/// Builds an HTTP Basic authorization value from the ISO-8859-1 bytes of "user:password";
		/// for user "a" and password "b" it yields "Basic YTpi".
		/// </summary>
		private string GetAuthentificationStr(string username, string password)
		{
			var str = username + ":" + password;
			str = Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(str));
			str = "Basic " + str;
			return str;
		}


		/// <summary>
		/// Repeats one test request per pass while ConnectionLost is true, yielding one frame
		/// between failed attempts with no longer delay; the first request that neither stalls nor
		/// returns an error calls OnReestablishedConnection.
		/// </summary>
		private IEnumerator RegainNetworkConnection()
		{
			if (!regainingConnection)
			{
				regainingConnection = true;
				while (ConnectionLost)
				{
					string url = connectionTestUrl;
					Debug.Log("Try to reestablish network connection to '" + url + "'");
					WWW www = new WWW(url);

					var lastDownloadProgressTime = Time.realtimeSinceStartup;
					var lastProgress = 0f;
					var timedOut = false;

					while (!www.isDone)
					{
						if (lastProgress != www.progress)
						{
							lastDownloadProgressTime = Time.realtimeSinceStartup;
							lastProgress = www.progress;
						}
						var passedTime = Time.realtimeSinceStartup - lastDownloadProgressTime;
						if (passedTime >= DownloadParameter.timeout)
						{
							timedOut = true;
							break;
						}

						if (www.progress == 1)
						{
							break;
						}

						yield return null;
					}

					try
					{
						if (!timedOut && string.IsNullOrEmpty(www.error))
						{
							OnReestablishedConnection();
							// OnReestablishedConnection has already cleared ConnectionLost; the
							// break skips the extra frame yield before the guard flag is reset.
							break;
						}
						else
						{
							if (timedOut)
							{
								throw new NetworkTimeoutException("Download from '" + url + "' timed out.");
							}
							else if (www.error == "404 Not Found")
							{
								throw new URLNotFoundException(www.error + "\nurl: '" + url + "' was not found!");
							}
							else if (www.error == "Cannot resolve destination host")
							{
								throw new NoNetworkException("There seems to be no network connection.\nurl:'" + url + "' could not be downloaded.");
							}
							else
							{
								throw new UnknownNetworkException("Unknown Network error '" + www.error + "' on url '" + url + "'");
							}
						}
					}
					catch (NetworkException ex)
					{
						Debug.LogError("Couldnt reestablish network Connection. Retry!\n" + ex.Message);
					}

					yield return null;
				}
				regainingConnection = false;
			}
		}
	}

	#region EventHandlers

	/// <summary>
	/// Carries the NetworkException that caused the lost connection to LostConnection subscribers.
	/// </summary>
	public class LostConnectionEventArgs : System.EventArgs
	{
		public LostConnectionEventArgs(NetworkException exception)
		{
			Exception = exception;
		}

		public NetworkException Exception { get; private set; }
	}

	#endregion
}
