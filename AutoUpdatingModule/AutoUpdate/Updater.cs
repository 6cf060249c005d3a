/*
 * Downloads an installer and a bootstrapper into a temp folder, then starts the bootstrapper,
 * showing progress in an UpdateForm. Start runs ProcDownload on a worker task, which reuses one
 * WebClient and blocks on evtPerDownload for each file until the DownloadFileCompleted handler or
 * Cancel sets it. Unless clientWorkAreCancelled was raised, Apply waits for the bootstrapper file
 * to become accessible, closes the window and launches it hidden. Cancel may run on another
 * thread; it raises the flag, cancels the WebClient and releases both events. Most failures are
 * logged and reported with a message box instead of being thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Utils;
using Configs = SolmeDor.Configs;
using AutoUpdatingModule.AutoUpdate.AutoUpdateHelper;

namespace AutoUpdatingModule.AutoUpdate
{
    public class Updater
    {
        public bool isFinished = false;
        public string InstallerUrl = string.Empty;
        public string BootstrapperUrl = string.Empty;

        private string downloadingStatus = string.Empty;
        /// <summary>
        /// Created signalled in Start, and set again when Start finishes and in Cancel.
        /// </summary>
        private ManualResetEvent evtDownload = null;
        /// <summary>
        /// Per-file gate: reset before each download, waited on by downloadOneFile, set by the
        /// completion handler or by Cancel.
        /// </summary>
        private ManualResetEvent evtPerDownload = null;
        private WebClient clientDownload = null;
        
        private string _tempFolder = string.Empty;
        /// <summary>
        /// Raised by Cancel or by a failed download; checked after the installer download and
        /// before Apply, so either stops the rest of the update.
        /// </summary>
        private bool clientWorkAreCancelled = false;
        private long totalSize = 0;
        private long nDownloadedTotal = 0;

        public EventHandler IsLoaded { get; set; }
        public List<string> Conflicts { get; set; }
        public UpdateForm DownloadConfirmationWindow { get; set; }
        public bool Result { get; set; }
        public string Version { get; set; }

        public Updater()
        {
            DownloadConfirmationWindow = new UpdateForm(this);
            IsLoaded += (sender, e) =>
            {
                // Invoke runs Close on the thread that owns the form's handle, because Apply
                // raises this event off that thread.
                DownloadConfirmationWindow.Invoke((Action)(() => DownloadConfirmationWindow.Close()));
            };
            Conflicts = new List<string>();
            _tempFolder = ConstFile.TEMPFOLDERNAME;
        }

        public async void Start()
        {           
            try
            {
                // Created already signalled.
                evtDownload = new ManualResetEvent(true);
                clientWorkAreCancelled = false;
                // The downloads block on a wait handle, so they run on a pool task; awaiting it
                // keeps Apply from starting until both files are done or the work was stopped.
                await ProcDownload();

                if (!clientWorkAreCancelled)
                    Apply();

                evtDownload.Set();
            }
            catch (ThreadAbortException)
            {
            }
        }
        private Task ProcDownload()
        {
            return Task.Factory.StartNew(() =>
            {
               
                    // A fresh, unsignalled gate for each run of ProcDownload.
                    evtPerDownload = new ManualResetEvent(false);
                    CreateTempFolder();
                    prepareWebClient();

                    downloadingStatus = Configs.MessagesConfig.InstallerDownloading;
                    downloadOneFile(InstallerUrl, ConstFile.INSTALLERPATH);
                    // A failed or cancelled installer download skips the bootstrapper entirely.
                    if (clientWorkAreCancelled)
                        return;
                                        
                    downloadingStatus = Configs.MessagesConfig.BootstrapperDownloading;
                    downloadOneFile(BootstrapperUrl, ConstFile.BOOTSTRAPPERPATH);
                                            
                    DealWithDownloadErrors();
                
            });
        }

        private void CreateTempFolder()
        {
            if (!Directory.Exists(_tempFolder))
            {
                Directory.CreateDirectory(_tempFolder);
            }
        }

        private void prepareWebClient()
        {
            clientDownload = new WebClient();
            clientDownload.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler((sender, e) =>
            {
                try
                {
                    // A failed download stops the update before anything is installed; a cancel
                    // comes from Cancel, which has already stopped it.
                    if (e.Error != null && !e.Cancelled)
                    {
                        clientWorkAreCancelled = true;
                        Logger.Exception<Updater>("File downloading error", e.Error, true);
                        ShowError();
                    }
                    else
                        DealWithDownloadErrors();
                    // Set on every outcome; without it downloadOneFile stays blocked in WaitOne.
                    evtPerDownload.Set();
                }
                catch (Exception ex)
                {
                    Logger.Exception<Updater>("Preparing web client error", ex, true);
                }
            });

            clientDownload.DownloadProgressChanged += progressChange;
        }

        private void progressChange(object sender, DownloadProgressChangedEventArgs e)
        {
            long received = e.BytesReceived;
            long total = e.TotalBytesToReceive;

            try
            {
                // Worked example: 512 of 2048 bytes gives 25, shown as "status [25%]".
                double percentage = (double)received / total * 100;              

                // Because the expression starts with a string, each char is appended as text
                // rather than summed as a number.
                DownloadConfirmationWindow.SetProgress(percentage, downloadingStatus + ' ' + '[' + Math.Round(percentage, 2) + '%' + ']');
            }
            catch (Exception ex)
            {
                Logger.Exception<Updater>("Progress changing error", ex, true);
            }
        }

        private void downloadOneFile(string fileUrl, string name)
        {
            try
            {
                // A malformed URL throws here, before any wait; the catch reports it but leaves
                // the cancel flag unset, so ProcDownload carries on.
                Uri urlAddress = new Uri(fileUrl);

                // Resetting first keeps a signal left from the previous file from letting WaitOne
                // return at once.
                evtPerDownload.Reset();
                clientDownload.DownloadFileAsync(urlAddress, name);

                evtPerDownload.WaitOne();

            }
            catch (Exception ex)
            {
                Logger.Exception<Updater>("File downloading error", ex, true);
                ShowError();

            }
        }

        private void DealWithDownloadErrors()
        {
            try
            {
                Config config = new Config();

                WebClient client = new WebClient();
                // The returned text is discarded; the call only checks that the configured server
                // answers, and an exception is logged and reported.
                client.DownloadString(config.ServerUrl);
            }
            catch (Exception ex)
            {
                Logger.Exception<Updater>("Dealing error", ex, true);
                ShowError();
            }
        }

        private void Apply()
        {
            
            try
            {
                // Counts once-a-second polls for access to the bootstrapper file.
                int currentStep = 1;
                if (!File.Exists(ConstFile.BOOTSTRAPPERPATH))
                {
                    throw new Exception(Configs.Errors.BootstrapperIsNotExists);
                }

                IsLoaded?.Invoke(this, new EventArgs());

                // Worked example: the label shows steps 1 to 5; after the fifth sleep currentStep
                // becomes 6 and the wait gives up, about five seconds in all.
                while (!EnvironementHelper.CheckFileAccess(ConstFile.BOOTSTRAPPERPATH))
                {
                    DownloadConfirmationWindow.SetProgress(100, $"{Configs.MessagesConfig.StartingInstallation} ({currentStep})");
                    Thread.Sleep(1000);
                    currentStep++;
                    if (currentStep == 6)
                        throw new Exception(Configs.Errors.UnableToRunBootstrapper);
                }
                
                // The window is closed here, earlier through IsLoaded, and again in finally, so
                // every path out of Apply leaves it closed.
                DownloadConfirmationWindow.Close();

                // StartProcess reports failure as 0, so that value means the bootstrapper did not
                // start.
                if (StartProcess(ConstFile.BOOTSTRAPPERPATH, ConstFile.BOOTSTRAPPERARGUMENTS) == 0)
                    throw new Exception(Configs.Errors.UnableToRunBootstrapper);

               

            }
            catch (Exception ex)
            {
                Logger.Exception<Updater>("Installing appliying error", ex, true);
                ShowError();
            }
            finally
            {
                try
                {
                    DownloadConfirmationWindow.Close();

                }
                catch (Exception ex)
                {
                    Logger.Exception<Updater>("Window closing error", ex, true);

                }

            }
        }

        /// <summary>
        /// Starts the file with no window and no error dialog and returns the new process id, or 0
        /// if starting threw.
        /// </summary>
        public int StartProcess(string processName, string commandLineArgs = null)
        {
            Logger.Message<Updater>("Starting bootstrapper");
            try
            {
                var p = new Process();
                p.StartInfo.FileName = processName;
                p.StartInfo.Arguments = commandLineArgs;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.ErrorDialog = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.Start();

                Logger.Message<Updater>("Bootstrapper is started");
                return p.Id;
            }
            catch (Exception e)
            {
                Logger.Exception<Updater>("Bootstrapper starting error", e, true);
                return 0;
            }
        }

        public void Cancel()
        {
            // The flag is raised first, so the worker sees it as soon as the events below wake it.
            clientWorkAreCancelled = true;

            if (clientDownload != null)
            {
                // The download ends with Cancelled set, which the completion handler does not
                // treat as an error.
                clientDownload.CancelAsync();
            }

            if (evtDownload != null)
            {
                evtDownload.Set();
            }
            if (evtPerDownload != null)
            {
                evtPerDownload.Set();
            }

            // A cancelled update is reported through Result as false.
            Result = false;

        }

        private void ShowError()
        {
            // One fixed message serves for every kind of failure in this class.
            MessageBox.Show("Update is finished unsuccessfully", "Update is failed");
        }
      
    }
}
