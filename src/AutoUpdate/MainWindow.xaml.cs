/*
 * Runs a self-update before starting the main application. The constructor loads UpdateConfig.xml
 * and then fetches the remote info.json to compare it with the local copy. When the remote version
 * is newer, a background worker stops the running application, backs up the listed files,
 * downloads each replacement and checks its MD5, and restores the backup if anything fails.
 * Whether or not the remote version is newer, a release sync then downloads any files of the
 * remote folder tree that are missing on disk. The worker's completion handler launches the
 * configured executable elevated and closes the window, while the local info.json, re-read on
 * every LocalVersion access, decides what counts as installed.
 */
using Elif_2._0.API;
using Elif_2._0.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using UpdateManager.Models;
using AutoUpdate.Models;
using System.Collections.ObjectModel;
using System.Web;

namespace AutoUpdate
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Used both as the local file name and as the name appended to URL_Update to fetch the
        /// remote copy, so URL_Update must end with a path separator.
        /// </summary>
        private String PATH_Info = "info.json";
        /// <summary>
        /// Set by MakeBackup to the timestamped backup folder; Restore reads it, so a restore can
        /// only act after a backup has been made in this run.
        /// </summary>
        private String currentBackupDirectory = "";
        private const string PATH_updateCfgfile = "UpdateConfig.xml";
        /// <summary>
        /// Optional override of the update URL taken from the first command-line argument; empty
        /// when none is given.
        /// </summary>
        private string REMOTE_UPDATE_URL;

        public MainWindow()
        {
            InitializeComponent();
            // Defaults are assigned first so LoadSettings has an object to serialize when no
            // configuration file exists yet.
            SystemClass.SETTINGS = new UpdateConfig();
            // Must be set before LoadSettings, which applies it on top of the loaded settings.
            REMOTE_UPDATE_URL = App.args.Length>0?App.args[0]:"";
            LoadSettings();
            CheckForUpdates();
        }

        #region settings
        /// <summary>
        /// Loads UpdateConfig.xml into SystemClass.SETTINGS, or writes the defaults out as a new
        /// file when it is missing.
        /// </summary>
        private void LoadSettings()
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(UpdateConfig));
            if (System.IO.File.Exists(PATH_updateCfgfile))
            {
                //carico nel settings il file di configurazione
                using (TextReader reader = new StreamReader(PATH_updateCfgfile))
                {
                    SystemClass.SETTINGS = (UpdateConfig)serializer.Deserialize(reader);
                    reader.Close();
                }
            }
            else
            {
                TextWriter writer = new StreamWriter(PATH_updateCfgfile);
                serializer.Serialize(writer, SystemClass.SETTINGS);
                writer.Close();
            }
            // The command-line URL takes precedence over the file; it is applied after
            // serialization, so it is never written back to UpdateConfig.xml.
            SystemClass.SETTINGS.URL_Update = String.IsNullOrEmpty(REMOTE_UPDATE_URL) ? SystemClass.SETTINGS.URL_Update : REMOTE_UPDATE_URL;
        }
        #endregion
        /// <summary>
        /// Kills every process whose name matches Process_ToKill, which is given without the .exe
        /// extension; an exception stops the loop, is shown in a message box and is not rethrown.
        /// </summary>
        private void KillProcessMain()
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(SystemClass.SETTINGS.Process_ToKill);
                foreach (var p in processes)
                {
                    p.Kill();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Asks the REST service for the release tree and downloads the files it lists that are
        /// missing locally; an error response, an empty body or any exception ends it silently, so
        /// the launch that follows is never blocked.
        /// </summary>
        private void SyncRelease()
        {
            ConsumingRestApp<SyncReleaseModel> req = new ConsumingRestApp<SyncReleaseModel>();
            Response<ObservableCollection<SyncReleaseModel>> resp = req.ConsumeRest(new { action = "syncrelease" }, "guestservice", false, null, null, true);

            if (resp.hasErrors || resp.body == null || resp.body.Count == 0)
                return;
            try
            {
                List<SyncReleaseModel> remoteFolder = resp.body.ToList();
                // Only the first returned element is used as the root, and it maps onto
                // SystemClass.APP_PATH itself rather than onto a subfolder named after it.
                List<Object> fileAndFolderToDownload = checkForReleaseUpdate(remoteFolder[0], SystemClass.APP_PATH, null, true);
                if (fileAndFolderToDownload.Count > 0)
                {
                    DownloadFiles(fileAndFolderToDownload);
                    if (Directory.Exists("ECache"))
                        Directory.Delete("ECache", true);
                }
                return;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Downloads each entry produced by checkForReleaseUpdate; entries are anonymous objects
        /// read through dynamic, and a failed download moves on to the next one without retrying.
        /// </summary>
        private void DownloadFiles(List<Object> reps)
        {
            for (int i = 0; i < reps.Count; i++)
            {
                using (WebClient client = new WebClient())
                {
                    
                    try
                    {
                        string fpath = ((dynamic)reps[i]).fpath;
                        // The target is the entry's folder plus the remote file name, URL-decoded
                        // so that encoded characters such as %20 become the spaces of the local
                        // file name.
                        string dpath = String.Format("{0}\\{1}", ((dynamic)reps[i]).dpath, Path.GetFileName(fpath));
                        dpath = HttpUtility.UrlDecode(dpath);
                        ReportLabel("Update " + Path.GetFileName(dpath));
                        client.DownloadFile(fpath, dpath);
                    }
                    catch (Exception)
                    {

                        continue;
                    }
                }
            }
            if (Directory.Exists("ECache"))
                Directory.Delete("ECache", true);
        }
        /// <summary>
        /// Walks the remote folder tree depth first and returns {dpath, fpath} entries for every
        /// file that does not exist locally, creating missing subfolders on the way; it returns
        /// null only when rfolder is null.
        /// </summary>
        private List<Object> checkForReleaseUpdate(SyncReleaseModel rfolder, String path, SyncReleaseModel cache = null, Boolean isRoot = false)
        {
            if (rfolder == null)
                return null;
            List<Object> fileToDownload = new List<Object>();
            if (cache == null)
            {
                // Reached on the root call and also whenever a remote subfolder has no namesake in
                // the cache, because FirstOrDefault then passes null down.
                cache = SystemClass.LoadLocalFilesDB();
            }

            //Processing Folders
            foreach (SyncReleaseModel fld in rfolder.folders)
            {
                // Children receive this folder's path and each child call appends its own name.
                // Example: with the root at C:\App and child lib holding x, lib's call gives
                // C:\App\lib and x's call gives C:\App\lib\x.
                String fpath = isRoot ? path : path + "\\" + rfolder.folder_name;
                SyncReleaseModel c_folder = cache.folders.Where(x => x.folder_name.Equals(fld.folder_name)).FirstOrDefault();
                List<Object> reps = checkForReleaseUpdate(fld, fpath, c_folder);
                if (reps != null && reps.Count > 0)
                    fileToDownload.AddRange(reps);
            }
            if (Directory.Exists("ECache"))
                Directory.Delete("ECache", true);
            String dpath = isRoot ? path : path + "\\" + rfolder.folder_name;
            // The root folder is the application path itself, so only subfolders are created; this
            // happens before files are queued so the later download has a target directory.
            if (!isRoot && !Directory.Exists(dpath))
                Directory.CreateDirectory(dpath);
            // compareFiles only checks whether each file exists under dpath and does not use the
            // contents of the cache object.
            List<string> toDownload = cache.compareFiles(rfolder.files, dpath);
            if (toDownload != null && toDownload.Count > 0)
            {
                toDownload.ForEach(x =>
                {
                    fileToDownload.Add(new { dpath = dpath, fpath = x });
                });
            }
            return fileToDownload;
        }

        /// <summary>
        /// Starts an asynchronous download of the remote info.json; all decisions are made in the
        /// completion handler, so the constructor returns at once.
        /// </summary>
        private void CheckForUpdates()
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.DownloadStringCompleted += (obj, ev) =>
                    {
                        // Reading ev.Result throws when the download failed or was cancelled; the
                        // catch then reports the error and still launches the application.
                        try
                        {
                            //deserializzo il json dell'ultima vrsione
                            VersionModel RemoteVersionInfo = JsonConvert.DeserializeObject<VersionModel>(ev.Result);
                            // Re-serializing yields the text later written to info.json, in this
                            // model's own property layout.
                            String VersionInfoJson = JsonConvert.SerializeObject(RemoteVersionInfo);

                            VersionModel vLocalVersionInfo = LocalVersion;
                            // When there is no local info.json, or it cannot be parsed, the remote
                            // info is saved as installed and the application starts without
                            // downloading or syncing anything.
                            if (vLocalVersionInfo == null)
                            {
                                File.WriteAllText(PATH_Info, VersionInfoJson);
                                CloseAndStartProc();
                            }
                            else
                            {
                                //faccio comparazione tra il file di ultima versione locale(se esiste) e la versione remota
                                VersionModel.VERSION_COMPARE versionCompareResult = vLocalVersionInfo.Compare(RemoteVersionInfo);

                                if (versionCompareResult == VersionModel.VERSION_COMPARE.GREATER)
                                {
                                    // The work runs off the UI thread, and RunWorkerCompleted
                                    // comes back to the UI thread, where closing the window is
                                    // allowed; the versioned update runs before the release sync.
                                    BackgroundWorker wrkScaricaVersione = new BackgroundWorker();
                                    wrkScaricaVersione.DoWork += (obj1, ev1) =>
                                    {
                                        StartProcedure(RemoteVersionInfo, VersionInfoJson);
                                        SyncRelease();
                                    };
                                    wrkScaricaVersione.RunWorkerCompleted += (o1, e1) =>
                                    {
                                        CloseAndStartProc();
                                    };
                                    #region update download and start update;
                                    wrkScaricaVersione.RunWorkerAsync();
                                    #endregion
                                }
                                else
                                {
                                    // Equal or older remote versions still run the release sync
                                    // before launching.
                                    BackgroundWorker wrkController = new BackgroundWorker();
                                    wrkController.DoWork += (o1, e1) =>
                                    {
                                        SyncRelease();
                                    };
                                    wrkController.RunWorkerCompleted += (o1, e1) =>
                                    {
                                        CloseAndStartProc();
                                    };
                                    wrkController.RunWorkerAsync();
                                }


                            }

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            CloseAndStartProc();
                        }
                    };
                    // URL_Update is concatenated directly with the file name, so a base ending in
                    // /updates/ fetches /updates/info.json.
                    wc.DownloadStringAsync(new System.Uri(SystemClass.SETTINGS.URL_Update + PATH_Info));
                }
            }
            catch (Exception ex)
            {
                // Only errors raised while starting the request reach this catch; in that case the
                // application is not launched and the window stays open.
                MessageBox.Show(ex.Message + "\n" + SystemClass.SETTINGS.URL_Update + PATH_Info);
            }
        }
        /// <summary>
        /// Starts Process_ToStart_AfterUpdate through the shell with the runas verb, which requests
        /// elevation; a refusal or a missing file is swallowed, and the window closes either way.
        /// </summary>
        private void CloseAndStartProc()
        {
            //apro elif
            ProcessStartInfo sInfo = new ProcessStartInfo();
            sInfo.CreateNoWindow = false;
            // The runas verb only takes effect with shell execution.
            sInfo.UseShellExecute = true;
            sInfo.Verb = "runas";
            sInfo.FileName = SystemClass.SETTINGS.Process_ToStart_AfterUpdate;
            sInfo.WindowStyle = ProcessWindowStyle.Normal;
            try
            {
                using (Process.Start(sInfo))
                {
                }
            }
            catch
            {
            }
            this.Close();
        }
        /// <summary>
        /// Applies a newer version by stopping the running application, then backing up and
        /// replacing the listed files. Any exception restores the backup and appends the message,
        /// or the inner one when present, to errors.log.
        /// </summary>
        private void StartProcedure(VersionModel remoteVersion, String remoteVersionInfoJson)
        {
            try
            {
                KillProcessMain();
                //attendo che il processo è chiuso
                Thread.Sleep(2000);
                // LocalVersion still reflects the old info.json here, so the files backed up are
                // those of the installed version.
                MakeBackup(LocalVersion);
                // info.json is written only after every file has passed its checksum, so a failed
                // update leaves the old version recorded; for a stable remote version the local
                // info.json keeps its previous content.
                if (DownloadFilesUpdated(remoteVersion))
                {
                    //solo se remoteVersion non è stable aggiorno il file info(versioning)
                    if (!remoteVersion.is_stable)
                        File.WriteAllText(PATH_Info, remoteVersionInfoJson);
                }
            }
            catch (Exception ex)
            {
                Restore(LocalVersion);
                File.AppendAllText("errors.log", String.Format("{0} - Error download {1}\n", DateTime.Now, ex.InnerException != null ? ex.InnerException.Message : ex.Message));
            }
        }
        /// <summary>
        /// Copies each listed file found in the working directory into a timestamped folder under
        /// backups, using the file name only, so any folder part of FileName is dropped; files not
        /// present locally are skipped.
        /// </summary>
        private void MakeBackup(VersionModel versionToBackup)
        {
            if (versionToBackup.FilesToUpdate == null)
                return;
            DateTime dtime = DateTime.Now;
            string dirName = "backups";
            // The trailing backslash lets file names be appended directly to this path.
            currentBackupDirectory = dirName + "\\" + dtime.ToString("dd-MM-yyyy__HH-mm-ss") + "\\";
            if (!Directory.Exists(dirName))
                Directory.CreateDirectory(dirName);
            if (!Directory.Exists(currentBackupDirectory))
                Directory.CreateDirectory(currentBackupDirectory);
            foreach (FileToUpdate fileToUpdate in versionToBackup.FilesToUpdate)
            {
                if (File.Exists(Path.GetFileName(fileToUpdate.FileName)))
                {
                    File.Copy(Path.GetFileName(fileToUpdate.FileName), currentBackupDirectory + Path.GetFileName(fileToUpdate.FileName), true);
                }
            }
        }
        /// <summary>
        /// Copies back each listed file that has a copy in the current backup folder, overwriting
        /// the file in the working directory; listed files without a backup copy are left as they
        /// are.
        /// </summary>
        private void Restore(VersionModel versionToRestore)
        {
            if (versionToRestore.FilesToUpdate == null)
                return;
            //RIPRISTINA CONTENUTO ORIGINALE
            if (Directory.Exists(currentBackupDirectory))
            {
                foreach (FileToUpdate fileToUpdate in versionToRestore.FilesToUpdate)
                {
                    if (File.Exists(currentBackupDirectory + Path.GetFileName(fileToUpdate.FileName)))
                    {
                        File.Copy(currentBackupDirectory + Path.GetFileName(fileToUpdate.FileName), Path.GetFileName(fileToUpdate.FileName), true);
                    }
                }
            }
        }
        /// <summary>
        /// Downloads every listed file from URL_Update into the working directory and verifies its
        /// MD5. It returns false for a null list, or after restoring the backup when a file still
        /// mismatches after its retries, and download exceptions propagate to StartProcedure.
        /// </summary>
        private Boolean DownloadFilesUpdated(VersionModel versionToDownload)
        {
            if (versionToDownload.FilesToUpdate == null)
                return false;
            using (WebClient client = new WebClient())
            {

                foreach (FileToUpdate fileToUpdate in versionToDownload.FilesToUpdate)
                {
                    int max_download_try = 0;
                    // Files whose names contain AutoUpdate or Newtonsoft are never replaced here
                    // and are not checksum-verified.
                    if (!fileToUpdate.FileName.Contains("AutoUpdate") && !fileToUpdate.FileName.Contains("Newtonsoft"))
                    {
                        
                        ReportLabel("Update " + Path.GetFileName(fileToUpdate.FileName));
                        client.DownloadFile(SystemClass.SETTINGS.URL_Update + Path.GetFileName(fileToUpdate.FileName), Path.GetFileName(fileToUpdate.FileName));
                        String fileDownloadedHash = getHash(fileToUpdate);
                        // The post-increment allows three retries: the checks see 0, 1 and 2 as
                        // below 3, so a file is downloaded at most four times, and a matching hash
                        // ends the loop before the counter is touched.
                        while (!fileDownloadedHash.Equals(fileToUpdate.checksum) && max_download_try++ < 3)
                        {
                            client.DownloadFile(SystemClass.SETTINGS.URL_Update + Path.GetFileName(fileToUpdate.FileName), Path.GetFileName(fileToUpdate.FileName));
                            fileDownloadedHash = getHash(fileToUpdate);
                        }
                        if (!fileDownloadedHash.Equals(fileToUpdate.checksum))
                        {
                            Restore(LocalVersion);
                            return false;
                        }
                    }
                }
                if (Directory.Exists("ECache"))
                    Directory.Delete("ECache", true);
            }

            return true;
        }
        /// <summary>
        /// Returns the file's MD5 as lowercase hex without dashes, the format checksum must use;
        /// any read error returns "-1", which cannot equal a 32-character digest and so counts as a
        /// mismatch.
        /// </summary>
        private String getHash(FileToUpdate fileToUpdate)
        {
            try
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(Path.GetFileName(fileToUpdate.FileName)))
                    {
                        return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
                    }
                }
            }
            catch
            {
                return "-1";
            }
        }
        private void ReportLabel(String reportingText)
        {
            // Called from BackgroundWorker threads, so the label is updated through the
            // dispatcher; BeginInvoke does not wait for the UI.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { _lbProgress.Text = reportingText; }));
        }
        /// <summary>
        /// Re-reads info.json on every access and returns null when the file is missing or cannot
        /// be parsed, so callers see any write made earlier in the run.
        /// </summary>
        VersionModel LocalVersion
        {
            get
            {
                VersionModel localVersion = null;
                try
                {
                    if (File.Exists(PATH_Info))
                        localVersion = JsonConvert.DeserializeObject<VersionModel>(File.ReadAllText(PATH_Info)); //deserializzo la versione locale memorizzata nel file di info
                }
                catch
                {

                }
                return localVersion;
            }
        }
    }
}
