/*
 * Static helpers for file paths, version checks, certificate lookup, helper-process launching and
 * update backups, plus an instance-level barcode reader that tells fast scanner keystrokes apart
 * from typing. Most paths are relative and resolve against the current working directory, while
 * APP_PATH and the localData paths built on it come from the entry assembly's folder. The kill
 * helpers read the shared static settings, which LoadSettingsUpdate fills from UpdateConfig.xml,
 * so it should run before them. Version getters cache their first successful result in public
 * static fields. Scanning needs InitBarcodeReader once per instance, then ReadBarcode for each
 * key, and results arrive through BarcodeRead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elif_2._0.Core
{
    public class SystemClass
    {
        /// <summary>
        /// This is only an instance default: the kill helper reads Process_ToKill from the static
        /// settings object, not this property.
        /// </summary>
        public string Process_ToKill { get; set; } = "Elif 2.0";
        /// <summary>
        /// Relative, so it resolves against the current working directory, which may differ from
        /// APP_PATH.
        /// </summary>
        const string PATH_updateCfgfile = "UpdateConfig.xml";
        /// <summary>
        /// Instance the kill and update-config helpers read; LoadSettingsUpdate replaces it, and
        /// the public SETTINGS property reads and sets it.
        /// </summary>
        private static AutoUpdate.Models.UpdateConfig settings = new  AutoUpdate.Models.UpdateConfig();

        public static AutoUpdate.Models.UpdateConfig SETTINGS { get => settings; set => settings = value; }
        public static string TEMPLATE_PATH => "Templates\\";
        public static string EXCEL_SALES_TEMPLATE_PATH => TEMPLATE_PATH + "SalesBookTmpl.xlsx";
        public static string EXCEL_SALES_KOSOVA_TEMPLATE_PATH => TEMPLATE_PATH + "SalesBookTemplKosova.xlsx";
        public static string EXCEL_PURCHASE_TEMPLATE_PATH => TEMPLATE_PATH + "PurchaseBookTmpl.xlsx";
        public static string EXCEL_PURCHASE_KOSOVA_TEMPLATE_PATH => TEMPLATE_PATH + "PurchaseBookKosova.xlsx";
        public static string TEMP => "Temp\\";
        public static bool isRestoredServerConfiguration = false;
        /// <summary>
        /// Reads only the first line of the .toml file under roaming AppData and splits it on '='.
        /// It returns the second piece with single quotes removed and then trimmed, so key = 'abc
        /// 12' gives abc 12. A missing file, an empty first line, no '=' or any exception yields
        /// the default below.
        /// </summary>
        public static string RustDeskId
        {
            get
            {
                string toRet = "000 000 000";
                try
                {
                    string filepath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RustDesk\\config\\RustDesk.toml";
                    if(!System.IO.File.Exists(filepath))
                    {
                       return toRet;
                    }
                    string value = "";
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(filepath))
                    {
                        value = reader.ReadLine();
                        reader.Close();
                    }
                     
                    if(string.IsNullOrEmpty(value))
                    {
                        return toRet;
                    }

                    string[] values = value.Split(new char[] { '=' });
                    if(values.Length < 2)
                    {
                        return toRet;
                    }
                    // With more than one '=' on the line, only the text between the first and the
                    // second is kept.
                    toRet = values[1].Replace("'", "").Trim();
                }
                catch { }
                return toRet;
            }
        }
        public static string APPDATA_PATH => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Folder of the entry executable; the other relative paths in this class do not go through
        /// it.
        /// </summary>
        public static string APP_PATH => System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        public static string PATH_ELIF_DATA_FOLDER => APP_PATH + "\\localData\\";
        public static string PATH_FOLDER_SERVER_CONFIG => "";
        public static string PATH_SERVER_CONFIG => PATH_ELIF_DATA_FOLDER + "sc.dat";
        public static string PATH_LOCAL_DATA => PATH_ELIF_DATA_FOLDER + "LocalData.xml";
        public static string PATH_LOCAL_DATA_JSON_BACKUP => PATH_ELIF_DATA_FOLDER + "LocalData.json";
        public static string PATH_SYNC_REPORTS_CACHE => PATH_ELIF_DATA_FOLDER + "reports.cache";
        public static string PATH_LICENSE_KEY => PATH_ELIF_DATA_FOLDER + "License.key";

        /// <summary>
        /// Reads ProductName from the 32-bit registry view of the Windows version key; isWindows10
        /// tests this string.
        /// </summary>
        public static string GetVersionLong()
        {
            string RegKeyName = @"SOFTWARE\Wow6432Node\Microsoft\Windows NT\CurrentVersion";
            var reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegKeyName);
            return reg.GetValue("ProductName").ToString();

        }
        /// <summary>
        /// ReadBarcode sets this on every key: true when the key came within 100 ms of the previous
        /// one.
        /// </summary>
        private bool isScanner;

        /// <summary>
        /// With restart, every FiscalizationService process is killed first. A new one is then
        /// started only when none is running, so a call without restart leaves a running instance
        /// alone. The executable path is relative to the current directory, and start failures are
        /// swallowed.
        /// </summary>
        public static void StartFiscalService(bool restart = false)
        {

            if (restart)
            {
                var all = System.Diagnostics.Process.GetProcessesByName("FiscalizationService");
                foreach (var item in all)
                    item.Kill();
            }

            if (System.Diagnostics.Process.GetProcessesByName("FiscalizationService").Length == 0)
            {
                // Use ProcessStartInfo class
                try
                {
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                    startInfo.FileName = "Fiscalization\\FiscalizationService.exe";
                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardError = true;
                    startInfo.UseShellExecute = false;
                    startInfo.CreateNoWindow = true;

                    System.Diagnostics.Process exeProcess = new System.Diagnostics.Process { StartInfo = startInfo, EnableRaisingEvents = true };
                    exeProcess.Start();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// StringWriter reports UTF-16 by default; overriding Encoding makes XML writers that
        /// target it declare utf-8 in their header.
        /// </summary>
        public sealed class Utf8StringWriter : System.IO.StringWriter
        {
            public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;
        }
        /// <summary>
        /// Returns the SHA-256 of the UTF-8 bytes as lowercase hex, two characters per byte, 64
        /// characters in all.
        /// </summary>
        private static string ComputeSha256Hash(string rawData)
        {
            // Create a SHA256   
            using (System.Security.Cryptography.SHA256 sha256Hash = System.Security.Cryptography.SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(rawData));

                // Convert byte array to a string   
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Drops milliseconds and smaller ticks and relabels the kind as Local without converting
        /// the clock time, so 10:15:30.789 UTC becomes 10:15:30 Local.
        /// </summary>
        public static DateTime FormatDateTime(DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, DateTimeKind.Local);
        }

        public static bool ValidateFiscalizationLibVersion()
        {
            var assembly = System.Reflection.Assembly.LoadFrom("Fiscalization.dll");
            Version assemblyVersion = assembly.GetName().Version;
            return assemblyVersion.CompareTo(new Version(4, 10, 0, 0)) <= 0;
        }

        /// <summary>
        /// Collects the current user's personal certificates. When NUIS is not blank, it keeps
        /// those whose Subject contains SN= plus the trimmed NUIS plus a comma, so " K1 " matches
        /// SN=K1, but not SN=K12,. Only when nothing matches does it search the local machine
        /// TrustedPublisher store the same way. Any exception, including a missing personal store,
        /// returns null.
        /// </summary>
        public static List<System.Security.Cryptography.X509Certificates.X509Certificate2> GetInstalledCertificates(string NUIS = "")
        {
            List<System.Security.Cryptography.X509Certificates.X509Certificate2> toRet = new List<System.Security.Cryptography.X509Certificates.X509Certificate2>();
            try
            {
                System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
                foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 cert in store.Certificates)
                {
                    toRet.Add(cert);
                }
                List<System.Security.Cryptography.X509Certificates.X509Certificate2> result = toRet.Where(x => string.IsNullOrEmpty(NUIS.Trim()) || x.Subject.Contains($"SN={NUIS.Trim()},")).ToList();
                if (result == null || result.Count == 0)
                {
                    // Drops the personal certificates so that the fallback result holds only the
                    // machine store's.
                    toRet.Clear();
                    System.Security.Cryptography.X509Certificates.X509Store backstore = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.TrustedPublisher, System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
                    // Opened read-only, so no administrator rights are needed; a missing store lands
                    // in the catch and returns null rather than an empty list.
                    backstore.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly | System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
                    foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 cert in backstore.Certificates)
                    {
                        toRet.Add(cert);
                    }
                    result = toRet.Where(x => string.IsNullOrEmpty(NUIS.Trim()) || x.Subject.Contains($"SN={NUIS.Trim()},")).ToList();
                    backstore.Close();
                }
                store.Close();
                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Removes the certificate from the current user's personal store only, so a certificate
        /// found through the machine fallback stays where it is. Returns false on any exception.
        /// </summary>
        public static bool DeleteCertificates(System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
        {
            try
            {
                System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite | System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
                store.Remove(cert);
                store.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lowercases the product name and strips its spaces, so Windows 10 Pro becomes
        /// windows10pro and matches.
        /// </summary>
        public static bool isWindows10
        {
            get
            {
                var os = GetVersionLong();
                return os.ToLower().Replace(" ", "").Trim().Contains("windows10");
            }
        }


        /// <summary>
        /// Without a name, it scans APP_PATH for a file matching the case-sensitive prefix and .exe
        /// suffix below; if one is there, it runs the fixed batch file in APP_PATH. With a name, it
        /// runs that file from APP_PATH. Nothing runs when the target file is missing, and start
        /// errors are swallowed.
        /// </summary>
        public static void LoadScripts(string script_name = null)
        {

            var files = string.IsNullOrEmpty(script_name) ? System.IO.Directory.GetFiles(APP_PATH) : Array.Empty<string>();
            if (!string.IsNullOrEmpty(string.IsNullOrEmpty(script_name) ? files.Where(x => System.IO.Path.GetFileName(x).StartsWith("rustdesk") && System.IO.Path.GetFileName(x).EndsWith(".exe")).FirstOrDefault() : script_name))
            {
                try
                {
                    string fileName = string.IsNullOrEmpty(script_name) ? APP_PATH + "\\" + "rustdesk_uac.bat" : APP_PATH + "\\" + script_name;
                    if (System.IO.File.Exists(fileName))
                    {
                        System.Diagnostics.Process.Start(fileName);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Walks a directory tree depth-first: each subfolder becomes a nested model through a
        /// recursive call given only the path, and each file becomes an entry holding its full
        /// path. Each call catches its own errors, so an unreadable subfolder turns into an empty
        /// model while its siblings are still listed. A failure at the top returns a new empty
        /// model, not the passed folder.
        /// </summary>
        public static AutoUpdate.Models.SyncReleaseModel LoadLocalFilesDB(string path = null, AutoUpdate.Models.SyncReleaseModel folder = null)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    path = APP_PATH;
                }
                if (folder == null)
                {
                    folder = new AutoUpdate.Models.SyncReleaseModel
                    {
                        folder_name = path
                    };
                }
                string[] directories = System.IO.Directory.GetDirectories(path);
                string[] files = System.IO.Directory.GetFiles(path);
                foreach (string d in directories)
                {
                    folder.folders.Add(LoadLocalFilesDB(d));
                }

                foreach (string fl in files)
                {
                    folder.files.Add(new AutoUpdate.Models.SyncReleaseFile { path = fl });
                }
                return folder;
            }
            catch (Exception)
            {
                return new AutoUpdate.Models.SyncReleaseModel();
            }

        }


        /// <summary>
        /// Writes XML despite the .cache extension; serialization and write errors reach the
        /// caller.
        /// </summary>
        public static void SaveReleaseSynCache(List<AutoUpdate.Models.SyncReleaseModel> cache)
        {
            // Overwrites the cache file, creating localData first when it is missing.
            CheckDirectory();
            using (System.IO.TextWriter textWriter = new System.IO.StreamWriter(PATH_SYNC_REPORTS_CACHE))
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(List<AutoUpdate.Models.SyncReleaseModel>));
                xmlSerializer.Serialize(textWriter, cache);
                textWriter.Close();
            }
        }
        /// <summary>
        /// Kills every process named by settings.Process_ToKill; the first Kill that fails stops
        /// the loop, and its message is shown in a dialog.
        /// </summary>
        private static void KillProcessMain()
        {
            try
            {
                foreach (var pr in System.Diagnostics.Process.GetProcessesByName(SystemClass.settings.Process_ToKill))
                    pr.Kill();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Same pattern, for processes named PreLoader.
        /// </summary>
        private static void KillPreloaderProcess()
        {
            try
            {
                foreach (var pr in System.Diagnostics.Process.GetProcessesByName("PreLoader"))
                    pr.Kill();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// When UpdateConfig.xml exists in the current directory, it replaces the shared settings.
        /// Otherwise the current settings are written there, so later runs load them.
        /// Deserialization errors are not caught.
        /// </summary>
        public static void LoadSettingsUpdate()
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(AutoUpdate.Models.UpdateConfig));
            if (System.IO.File.Exists(PATH_updateCfgfile))
            {
                // Disposed even when Deserialize throws, so the file is not left locked.
                using (System.IO.TextReader textReader = new System.IO.StreamReader(PATH_updateCfgfile))
                {
                    SystemClass.settings = (AutoUpdate.Models.UpdateConfig)xmlSerializer.Deserialize(textReader);
                    textReader.Close();
                }
            }
            else
            {
                System.IO.TextWriter textWriter = new System.IO.StreamWriter(PATH_updateCfgfile);
                xmlSerializer.Serialize(textWriter, SystemClass.settings);
                textWriter.Close();

            }
        }

        /// <summary>
        /// Every backup path below is relative to the current working directory.
        /// </summary>
        public static string BACKUP_FOLDER => "backups\\";
        public static string SC_DATA_BACKUP => System.IO.Path.Combine(BACKUP_FOLDER, "sc_DataBackup.dat");
        public static string ELIF_2_0_EXE => "Elif 2.0.exe";
        public static string ELIF_2_0 => "Elif 2.0";
        public static string ELIF_BACKUPS => System.IO.Path.Combine(BACKUP_FOLDER, "ELIF_BACKUPS");
        public static string ELIF_2_0_EXE_BACKUP => System.IO.Path.Combine(ELIF_BACKUPS, ELIF_2_0_EXE);
        public static string ELIF_Fiscalization => "Fiscalization";
        public static string ELIF_Fiscalization_dll => "Fiscalization.dll";
        public static string ELIF_Fiscalization_dll_BACKUP => System.IO.Path.Combine(ELIF_BACKUPS, ELIF_Fiscalization_dll);
        /// <summary>
        /// Copies the trimmed contents of sc.dat from localData into backups, overwriting the
        /// earlier copy; errors show a warning dialog instead of propagating.
        /// </summary>
        public static void BackupServerConfigurationData()
        {
            if (System.IO.File.Exists(PATH_SERVER_CONFIG))
            {
                try
                {
                    string data = System.IO.File.ReadAllText(PATH_SERVER_CONFIG).Trim();
                    if (!System.IO.Directory.Exists(BACKUP_FOLDER))
                    {
                        System.IO.Directory.CreateDirectory(BACKUP_FOLDER);
                    }
                    System.IO.File.WriteAllText(SC_DATA_BACKUP, data);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Backup i sc.dat", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Keeps one fixed-name backup of the executable plus timestamped older ones. An existing
        /// backup is first copied aside under a name built from the current time and then deleted;
        /// after that, the current file is copied in.
        /// </summary>
        public static void CreateBackupOffElifExe()
        {
            if (System.IO.File.Exists(SystemClass.ELIF_2_0_EXE))
            {
                try
                {
                    if (!System.IO.Directory.Exists(ELIF_BACKUPS))
                    {
                        System.IO.Directory.CreateDirectory(ELIF_BACKUPS);
                    }

                    if (System.IO.File.Exists(ELIF_2_0_EXE_BACKUP))
                    {
                        DateTime now = DateTime.Now;
                        // Fields are not zero-padded, so 9 seconds and 42 ms appear as _9_42; the
                        // millisecond field lets names made within the same second still differ.
                        string datString = string.Format("{0}__{1}_{2}_{3}_{4}_{5}_{6}_{7}.exe",
                        SystemClass.ELIF_2_0,
                        now.Day,
                        now.Month,
                        now.Year,
                        now.Hour,
                        now.Minute,
                        now.Second,
                        now.Millisecond);
                        System.IO.File.Copy(ELIF_2_0_EXE_BACKUP, System.IO.Path.Combine(ELIF_BACKUPS, datString));
                        // File.Copy below does not overwrite, so the old backup has to be gone or
                        // the copy throws.
                        System.IO.File.Delete(ELIF_2_0_EXE_BACKUP);
                    }
                    System.IO.File.Copy(System.IO.Path.GetFileName(SystemClass.ELIF_2_0_EXE), ELIF_2_0_EXE_BACKUP);

                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Backup i Elif 2.0.exe", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Same rotation as the executable backup, applied to Fiscalization.dll.
        /// </summary>
        public static void CreateBackupOffFiscalization_dll()
        {
            if (System.IO.File.Exists(SystemClass.ELIF_Fiscalization_dll))
            {
                try
                {
                    if (!System.IO.Directory.Exists(ELIF_BACKUPS))
                    {
                        System.IO.Directory.CreateDirectory(ELIF_BACKUPS);
                    }

                    if (System.IO.File.Exists(ELIF_Fiscalization_dll_BACKUP))
                    {
                        DateTime now = DateTime.Now;
                        string datString = string.Format("{0}__{1}_{2}_{3}_{4}_{5}_{6}_{7}.dll",
                        SystemClass.ELIF_Fiscalization,
                        now.Day,
                        now.Month,
                        now.Year,
                        now.Hour,
                        now.Minute,
                        now.Second,
                        now.Millisecond);
                        System.IO.File.Copy(ELIF_Fiscalization_dll_BACKUP, System.IO.Path.Combine(ELIF_BACKUPS, datString));

                        System.IO.File.Delete(ELIF_Fiscalization_dll_BACKUP);
                    }
                    System.IO.File.Copy(System.IO.Path.GetFileName(SystemClass.ELIF_Fiscalization_dll), ELIF_Fiscalization_dll_BACKUP);

                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Backup i Fiscalization.dll", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
            }
        }
        /// <summary>
        /// Cache for GetCurrentVersion; it stays null until info.json has parsed once.
        /// </summary>
        public static UpdateManager.Models.VersionModel CurrentVersion = null;
        /// <summary>
        /// A missing info.json returns a fresh empty model before the cache is checked and leaves
        /// the cache as it is. With reload false, a cached value is reused; otherwise the file is
        /// parsed again. A parse failure returns an empty model and keeps the previous cache.
        /// </summary>
        public static UpdateManager.Models.VersionModel GetCurrentVersion(bool reload = false)
        {
            string version_filePath = "info.json";
            if (!System.IO.File.Exists(version_filePath)) return new UpdateManager.Models.VersionModel();
            if(!reload && CurrentVersion != null) { return CurrentVersion; }
            try
            {
                CurrentVersion = Newtonsoft.Json.JsonConvert.DeserializeObject<UpdateManager.Models.VersionModel>(System.IO.File.ReadAllText(version_filePath));
                return CurrentVersion;
            }
            catch (Exception)
            {
                return new UpdateManager.Models.VersionModel();
            }
        }

        public static string _auVersion = "";

        /// <summary>
        /// Loads AutoUpdate.exe from the current directory and caches its assembly version string.
        /// A failure returns empty and leaves the cache empty, so the next call tries again.
        /// </summary>
        public static string GetAutoUpdateCurrentVersion()
        {
            if (!string.IsNullOrEmpty(_auVersion)) { return _auVersion; }
            try
            {
                var assembly = System.Reflection.Assembly.LoadFrom("AutoUpdate.exe");
                Version assemblyVersion = assembly.GetName().Version;
                _auVersion = assemblyVersion.ToString();
                return _auVersion;
            }
            catch (Exception)
            {
                return "";
            }
        }
        
        public static string _dllVersion = "";
        /// <summary>
        /// Same caching, for Fiscalization.dll; unlike ValidateFiscalizationLibVersion, load errors
        /// here give an empty string.
        /// </summary>
        public static string GetDLLNativeVersion()
        {
            if (!string.IsNullOrEmpty(_dllVersion)) { return _dllVersion; }
            try
            {
                var assembly = System.Reflection.Assembly.LoadFrom("Fiscalization.dll");
                Version assemblyVersion = assembly.GetName().Version;
                return _dllVersion = assemblyVersion.ToString();
            }
            catch
            {
                return "";
            }
        }

        public static string _exeVersion = "";
        /// <summary>
        /// Same caching, for the main executable.
        /// </summary>
        public static string GetEXENativeVersion()
        {
            if (!string.IsNullOrEmpty(_exeVersion)) { return _exeVersion; }
            try
            {
                var assembly = System.Reflection.Assembly.LoadFrom("Elif 2.0.exe");
                Version assemblyVersion = assembly.GetName().Version;
                return _exeVersion = assemblyVersion.ToString();
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Creates localData under APP_PATH when it is missing; SaveReleaseSynCache calls this
        /// before writing.
        /// </summary>
        private static void CheckDirectory()
        {
            if (!System.IO.Directory.Exists(PATH_ELIF_DATA_FOLDER))
            {
                System.IO.Directory.CreateDirectory(PATH_ELIF_DATA_FOLDER);
            }
        }
        /// <summary>
        /// Runs the path through the shell with the runas verb, which asks for elevation and needs
        /// UseShellExecute. Any failure, including a declined prompt, is swallowed. Disposing the
        /// process only releases the handle and does not wait for it.
        /// </summary>
        public static void StartProcess(string path)
        {
            System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo();
            start.CreateNoWindow = false;
            start.UseShellExecute = true;
            start.FileName = path;
            start.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            start.Verb = "runas";
            try
            {
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(start))
                {
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Must run once before ReadBarcode, since a second call adds the tick handlers again. The
        /// 200 ms timer, started on the first fast key, ends a scan and processes the buffer. The
        /// 400 ms cleaner, started on the first key in an empty period, empties the buffer so slow
        /// typing never builds up.
        /// </summary>
        public void InitBarcodeReader()
        {
            timerCleaner.Interval = TimeSpan.FromMilliseconds(400);
            timer.Interval = TimeSpan.FromMilliseconds(200);
            timerCleaner.Tick += (object obj, EventArgs ev) =>
            {
                timerCleaner.Stop();
                BarCodeStr = "";
                //Устройство не дубастое, быстро клавиши не жмет, поэтому такая задержка
            };

            timer.Tick += (object obj, EventArgs ev) =>
            {
                timer.Stop();

                // A buffer holding NumPad or Back came from typing and is dropped here; the
                // cleaner clears it later.
                if (string.IsNullOrEmpty(BarCodeStr)
                    || BarCodeStr.Contains("NumPad")//сработка на клавиатуре
                    || BarCodeStr.Contains("Back"))
                {
                    return;
                }

                // Strips key-name noise: digit keys arrive as D0 to D9, so D1D2Return becomes 12,
                // and LeftShift loses Left and then Shift.
                BarCodeStr = BarCodeStr.
                    Replace("D", "").
                    Replace("Return", "").
                    Replace("Left", "").//это не те левые
                    Replace("Shift", "").
                    Replace("Tab", "").
                    Replace(" ", "");

                // The cleaned code goes to the listeners before the buffer is reset.
                BarcodeRead?.Invoke(this, BarCodeStr);
                BarCodeStr = "";
            };
        }

        #region Reader
        /// <summary>
        /// Time of the previous key; it starts at construction, so a key within 100 ms of creating
        /// the instance counts as fast.
        /// </summary>
        private DateTime lastEv = DateTime.Now;

        /// <summary>
        /// Both timers tick on the dispatcher of the thread that constructs this instance, so
        /// BarcodeRead is raised on that thread.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer timerCleaner = new System.Windows.Threading.DispatcherTimer();

        private string BarCodeStr = "";//строка просто

        /// <summary>
        /// Raised with the cleaned code of each scan.
        /// </summary>
        public event EventHandler<string> BarcodeRead;

        /// <summary>
        /// Appends each key's name to the buffer. The first key of a scan follows a pause, so it is
        /// not fast. The second key starts the end-of-scan timer, so the code should arrive within
        /// about 200 ms of it; later keys start a new timer run or are removed by the cleaner.
        /// </summary>
        public void ReadBarcode(System.Windows.Input.Key key)
        {
            if ((DateTime.Now - lastEv).TotalMilliseconds < 100)// эмпирическое правило, люди не способны жать кнопки так быстро
            {
                isScanner = true;
            }
            else { isScanner = false; }
            lastEv = DateTime.Now;
            BarCodeStr += key.ToString();

            if (isScanner && !timer.IsEnabled)//начали первый код читаем
            {
                timer.Start();//таймер код закончен, в обработке у нас может и NumPad быть и проч. с клавы значит а не штрихкод
            }
            if (!timerCleaner.IsEnabled)
            {
                timerCleaner.Start(); // сбросить строку кода
            }
        }
        #endregion
    }
}
