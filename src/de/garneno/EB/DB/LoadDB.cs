/*
 * Downloads the database file named by dbName into the app's persistent data folder when the scene
 * starts, and reports through DbExists whether a usable local copy is there. Awake copies the
 * Inspector settings into static fields so other code can read them without a reference to this
 * component. DownloadDB queues the file on the Downloader and polls its progress. A lost
 * connection stops that coroutine, and if a download was running, a one-time handler restarts it
 * when the connection returns. With a forced connection, no network or a failed download deletes
 * the local file instead of using it.
 */
using de.garneno.Network;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Net.NetworkInformation;

namespace de.garneno.EB.DB
{
    public class LoadDB : MonoBehaviour
    {
        public string dbName;

        public string company;

        /// <summary>
        /// Copied into the static ForcedInternetConnection in Awake; DownloadDB mostly reads the
        /// static copy.
        /// </summary>
        public bool forcedInternetConnection = true;

        public string workerAdressFile;

        /// <summary>
        /// This and the other static fields are set in Awake from this component's Inspector
        /// fields.
        /// </summary>
        public static string staticCompany;

        public static string staticWorkerAdressFile;

        public static bool ForcedInternetConnection;

        public bool DbExists
        {
            get => _dbExists;
            private set {
                _dbExists = value; }
        }

        public Text warning;

        private bool _dbExists;

        private string localDBPath;

        /// <summary>
        /// True while a download is in flight; it keeps UpdateDB and DownloadDB from starting a
        /// second one.
        /// </summary>
        private bool downloading;

        private Downloader downloader;

        /// <summary>
        /// Kept so that the lost-connection handler can stop the running download.
        /// </summary>
        private Coroutine downloadRoutine;

        private void Awake()
        {
            staticCompany = company;
            ForcedInternetConnection = forcedInternetConnection;
            staticWorkerAdressFile = workerAdressFile;
        }

        // Start is called before the first frame update
        void Start()
        {
            downloader = FindObjectOfType<Downloader>();

            localDBPath = Path.Combine(Application.persistentDataPath, dbName);

            downloadRoutine = StartCoroutine(DownloadDB(dbName));
            
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void UpdateDB()
        {
            // Ignored while a download runs. Otherwise the local file is removed first, so
            // DbExists is false until the new copy arrives.
            if(!downloading)
            {
                DeleteDb();
                downloadRoutine = StartCoroutine(DownloadDB(dbName));
            }
        }

        public void DeleteDb()
        {
            DbExists = false;
            if (File.Exists(localDBPath))
            {
                File.Delete(localDBPath);
            }            
        }

        private IEnumerator DownloadDB(string dbName)
        {
            if (!downloading) {
                // Registered on each pass and removed at the end, or by the handler when it stops
                // the coroutine.
                downloader.LostConnection += Downloader_LostConnection;
                Debug.Log("Download DB: '" + company + "/" + this.dbName + "'");
                // Only the device's network availability is checked here; the download itself can
                // still fail.
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    Debug.Log("Network connection established");

                    downloading = true;
                    string dbDownloadUrl = Path.Combine(Path.Combine("https://cdn.example/content/", company), this.dbName);
                    downloader.QueueDownloadFile(dbDownloadUrl, localDBPath, true);

                    bool error = false;
                    // Polls until the progress value leaves [0, 1). A value of 1 or more means
                    // done; a negative value is treated as a failed download below.
                    while (downloader.downloadsRelProgress[localDBPath] < 1f && downloader.downloadsRelProgress[localDBPath] >= 0f)
                    {
                        yield return null;
                    }

                    if (ForcedInternetConnection && downloader.downloadsRelProgress[localDBPath] < 0f)
                    {
                        Debug.LogError("no db with name '" + dbName + "' on server");
                        warning.text = "Didn't found valid license or there is no internet connection! For licensing contact license@licensing.example";
                        File.Delete(localDBPath);
                        error = true;
                    }

                    // Reflects whether the file is on disk after the download, so a failed forced
                    // download, whose file was just deleted, leaves this false.
                    DbExists = File.Exists(localDBPath);


                    downloading = false;
                }
                else if (ForcedInternetConnection && File.Exists(localDBPath))
                {
                    warning.text = "No Internet Connection\nConnect your Computer to the internet and restart the application!";
                    File.Delete(localDBPath);
                }
                else if (!ForcedInternetConnection)
                {
                    // Without a forced connection the database on the device is used offline.
                    DbExists = File.Exists(localDBPath);
                }
                downloader.LostConnection -= Downloader_LostConnection;
            }
            else if (!forcedInternetConnection)
            {
                // Reached only while another download runs; without a forced connection, the file
                // currently on disk decides DbExists.
                Debug.Log("localDBPath: " + localDBPath);
                DbExists = File.Exists(localDBPath);
            }
        }

        /// <summary>
        /// Stops the download coroutine. Its own unsubscribe at the end will then never run, so the
        /// handler removes itself here.
        /// </summary>
        private void Downloader_LostConnection(object sender, LostConnectionEventArgs e)
        {
            // The flag is read before the coroutine is stopped, to know whether a download was
            // interrupted.
            bool downloaded = downloading;
            if (downloadRoutine != null)
            {
                StopCoroutine(downloadRoutine);
                downloader.LostConnection -= Downloader_LostConnection;
                if (!ForcedInternetConnection)
                {
                    DbExists = File.Exists(localDBPath);
                }
            }
            if (downloaded)
            {
                downloading = false;
                // Subscribed only for an interrupted download. The restart handler unsubscribes
                // after one call, so each loss triggers at most one retry.
                downloader.ReestablishedConnection += Downloader_ReestablishedConnection;
            }
        }

        private void Downloader_ReestablishedConnection(object sender)
        {
            downloadRoutine = StartCoroutine(DownloadDB(dbName));
            downloader.ReestablishedConnection -= Downloader_ReestablishedConnection;
        }

    }
}
