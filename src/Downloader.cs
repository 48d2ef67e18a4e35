/*
 * Downloads a version file in the background and reports progress and the outcome to the page
 * shown in the main form's browser control, through its script functions. getDownloader keeps one
 * shared instance and replaces the stored form on every call. WebClient events reach static
 * handlers, which forward to that shared instance, so downloadVersion must be called on the object
 * getDownloader returned.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security;

namespace SEPAmacher
{
    class Downloader
    {
        /// <summary>
        /// Overwritten by each getDownloader call; every script call goes to the form stored last.
        /// </summary>
        static SEPAmacherForm MainForm;
        static Downloader downloader = null;

        public static Downloader getDownloader(SEPAmacherForm mainform)
        {
            MainForm = mainform;
            if (downloader == null)
                downloader = new Downloader();

            return downloader;
        }

        public void downloadVersion(string version)
        {
            // The version number goes to the page, so the progress view can name it.
            object[] arguments = new object[1];
            arguments[0] = version;
            MainForm.wb.Document.InvokeScript("showDownloadProgress", arguments);

            // Sets the protocol for the whole process before the request is made, so later
            // connections also use TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            WebClient webClient = new WebClient();
            Uri uri = new Uri("https://www.talremex.net/SEPAmacher/downloads/SEPAmacher" + version + ".zwipk");
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCompleted);
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadFileProgress);

            // CreateDirectory does nothing if the folder exists.
            System.IO.Directory.CreateDirectory(SEPASettings.InstallFolder);
            System.IO.Directory.CreateDirectory(SEPASettings.KernelInstallFolder);
         
            // Returns at once; the result arrives only through the two handlers above.
            webClient.DownloadFileAsync(uri, SEPASettings.TempInstallPath);
        }

        private static void DownloadFileProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            downloader.downloadFileProgress(sender,e);
        }

        private void downloadFileProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            object[] arguments = new object[1];
            arguments[0] = e.ProgressPercentage;
            MainForm.wb.Document.InvokeScript("updateDownloadProgress", arguments);

        }

        private static void DownloadFileCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            downloader.downloadFileCompleted(sender, e);
        }

        private void downloadFileCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            // Cancellation and network errors both show the cancel view; this handler does nothing
            // with the downloaded file itself.
            if (e.Cancelled || e.Error != null)
            {
                MainForm.wb.Document.InvokeScript("showCancelInstallation");
            }
            else
            {
                MainForm.wb.Document.InvokeScript("showInstallationSuccessfull");
            }
        }
    }
}
