/*
 * Checks and installs updates of an application's files against an HTTP release server, using a
 * manifest named deployment.xml. Get_DeploymentInfo downloads the manifest into the application's
 * tmp folder, deserializes it into a DeploymentInfo and deletes the local copy. Check_Updates
 * compares each listed file's MD5 with the local file and records whether a changed file needs a
 * restart. Update, run directly or on the thread pool through UpdateAsync, downloads each outdated
 * file into tmp, verifies its MD5 and moves it into place, raising StartUpdate, StartDownloadFile,
 * DownloadStateChanged and UpdateComplete as it goes. A single file's failure sets update_failed
 * and the loop moves on to the remaining files.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Configuration.Install;
using System.Net.NetworkInformation;
using BRADEDEX.Utils.FileHasher;
using BRADEDEX.Utils.HttpUtils;

namespace BRADEDEX.Deployment
{
    /// <summary>
    /// Shared signature of the progress events; depending on which event raised it, the
    /// DeploymentClientEventArgs carries a file list, a file name or a percentage.
    /// </summary>
    public delegate void DeploymentProgressHandler(object sender, DeploymentClientEventArgs e);
    /// <summary>
    /// Keeps product name, server and root directory as given at construction. Check_Updates sets
    /// the restart flag and nothing shown clears it, while Update resets update_failed at the start
    /// of each run.
    /// </summary>
    internal class DeploymentClient
    {
        #region enums
        /// <summary>
        /// Status der DeploymentClient.Check_Updates-Methode
        /// </summary>
        public enum returnvalues : int
        {
            /// <summary>
            /// Check_Updates returns CONNECTION_ERROR only for a DNS name resolution failure; every
            /// other failure to fetch or parse the manifest becomes FILE_NOT_FOUND.
            /// </summary>
            UPDATE_AVAILABLE = 0,
            NO_UPDATE_AVAILABLE = 1,
            CONNECTION_ERROR = 2,
            FILE_NOT_FOUND = 3,
            GENERAL_ERROR = 4
        }
        #endregion

        private string _s_Productname;
        /// <summary>
        /// Base URL; request URLs are built by plain concatenation as
        /// &lt;server&gt;/&lt;product&gt;/deployment.xml or
        /// &lt;server&gt;/&lt;product&gt;/&lt;version&gt;/&lt;name&gt;.
        /// </summary>
        private string _s_ReleaseServer;
        /// <summary>
        /// Local paths are concatenated as root + location + name with no separators added, so
        /// location must supply them: root "C:\App", location "\bin\", name "a.dll" gives
        /// "C:\App\bin\a.dll".
        /// </summary>
        private string _s_ApplicationRootDirectory;
        /// <summary>
        /// Copied from the manifest by Check_Updates; null until Check_Updates has read a manifest.
        /// </summary>
        private string _s_downloadlink;
        /// <summary>
        /// Set to true when an outdated file's Restart element converts to true.
        /// </summary>
        private bool _b_restart_application;
        /// <summary>
        /// Reset at the start of Update; set when one file fails or when the background run throws.
        /// </summary>
        private bool _b_update_failed;

        /// <summary>
        /// Most recently parsed manifest, assigned by Get_DeploymentInfo.
        /// </summary>
        private DeploymentInfo _di_RequiredFiles;
        /// <summary>
        /// Wird ausgelöst, wenn das Update gestartet wird. 
        /// </summary>
        public event DeploymentProgressHandler StartUpdate;
        /// <summary>
        /// Wird ausgelöst, wenn der Download einer Datei gestartet wird.
        /// </summary>
        public event DeploymentProgressHandler StartDownloadFile;
        /// <summary>
        /// Wird ausgelöst, wenn sich Datenübermittlung geändert hat.
        /// </summary>
        public event DeploymentProgressHandler DownloadStateChanged;
        /// <summary>
        /// Wird ausgelöst, wenn das Update komplett ist.
        /// </summary>
        public event System.EventHandler UpdateComplete;
        /// <summary>
        /// Gibt den Wert wider, ob die Applikation neu gestartet werden muss.
        /// </summary>
        public bool restart_application
        {
            get { return _b_restart_application; }
        }
        /// <summary>
        /// Gibt den Wert wider, ob das letzte Update fehlgeschlagen ist (Server nicht erreichbar oder eine Datei nicht installiert).
        /// </summary>
        public bool update_failed
        {
            get { return _b_update_failed; }
        }

        #region constructor
        /// <summary>
        /// DeploymentClient initialisieren
        /// </summary>
        /// <param name="s_ProductName"> Produktname</param>
        /// <param name="s_ReleaseServer">Http-Adresse des deployment Servers</param>
        /// <param name="s_ApplicationRootDirectory">Verzeichnis der Applikation</param>
        public DeploymentClient(string s_ProductName, string s_ReleaseServer, string s_ApplicationRootDirectory)
        {
            _s_Productname = s_ProductName;
            _s_ReleaseServer = s_ReleaseServer;
            _s_ApplicationRootDirectory = s_ApplicationRootDirectory;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Informationen über die Produktversion aus dem Releaseserver lesen.
        /// </summary>
        /// <returns>aktuelle DeploymentInfo</returns>
        private DeploymentInfo Get_DeploymentInfo()
        {
            // The tmp subfolder stages both the manifest and the downloaded files, so it must
            // exist before any download.
            if (!Directory.Exists(_s_ApplicationRootDirectory + @"\tmp"))
            {
                Directory.CreateDirectory(_s_ApplicationRootDirectory + @"\tmp");
                Console.WriteLine("Directory " + _s_ApplicationRootDirectory + @"\tmp " + "created!");
            }
            FileDownloader fd = new FileDownloader();
            try
            {
                // Removes a leftover manifest so the file parsed below comes from this download.
                if (File.Exists(_s_ApplicationRootDirectory + @"\tmp\deployment.xml"))
                {
                    // Alte Datei loeschen
                    File.Delete(_s_ApplicationRootDirectory + @"\tmp\deployment.xml");
                }
                fd.Download(_s_ReleaseServer + "/" + _s_Productname + "/" + "deployment.xml", _s_ApplicationRootDirectory + @"\tmp\deployment.xml");
            }
            catch (Exception e_other)
            {
                Console.WriteLine("Could not download file -> " + e_other.Message);
                // Rethrown so callers can map the failure: Check_Updates turns it into a return
                // code, while Update lets it propagate.
                throw e_other;
            }
            //XML-Datei in eine Instanz des File_Deployment_Struktur-Objekt einlesen
            XmlSerializer xml_s = new XmlSerializer(typeof(DeploymentInfo));
            DeploymentInfo di;
            // A deserialization error is not caught here, so it propagates and the local manifest
            // is left in tmp because the delete below is not reached.
            using (TextReader tr = new StreamReader(_s_ApplicationRootDirectory + @"\tmp\deployment.xml"))
            {
                di = (DeploymentInfo)xml_s.Deserialize(tr);
            }
            _di_RequiredFiles = di;
            // The parsed manifest stays cached in the field; only the local file is removed.
            File.Delete(_s_ApplicationRootDirectory + @"\tmp\deployment.xml");
            return di;
        }

        /// <summary>
        /// Prüft, ob ein Pfad innerhalb des angegebenen Verzeichnisses liegt.
        /// </summary>
        private static bool IsPathInside(string s_BaseDirectory, string s_Path)
        {
            try
            {
                // Appending a backslash makes the base end in a separator, so a sibling such as
                // "C:\App2\x" does not match the base "C:\App\".
                string s_base = Path.GetFullPath(s_BaseDirectory + @"\");
                // GetFullPath resolves ".." segments, so "C:\App\..\x" becomes "C:\x" and fails
                // the prefix test.
                string s_full = Path.GetFullPath(s_Path);
                return s_full.StartsWith(s_base, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any path that GetFullPath rejects counts as outside.
                return false;
            }
        }

        /// <summary>
        /// Prüft, ob Ziel- und Temporärpfad einer Datei innerhalb des Applikationsverzeichnisses liegen.
        /// </summary>
        private bool IsValidLocation(RequiredFiles requiredfile)
        {
            // Both the final destination and the staging copy tmp\name must resolve inside their
            // directories, so a name or location whose ".." segments climb out causes the file to
            // be skipped. Only Update calls this check.
            string s_root = _s_ApplicationRootDirectory;
            return IsPathInside(s_root, s_root + requiredfile.s_location + requiredfile.s_name)
                && IsPathInside(s_root + @"\tmp", s_root + @"\tmp\" + requiredfile.s_name);
        }

        /// <summary>
        /// Dateiversion prüfen
        /// </summary>
        /// <param name="s_FileName">zu überprüfende Datei</param>
        /// <returns>returnwert (true bei aktuellerDatei, false bei (nicht- aktuellerDatei)</returns>
        private bool CheckFileVersion(string s_FileName, string s_Md5)
        {
            // Any exception while hashing counts as outdated, so a file that cannot be hashed is
            // downloaded again.
            try
            {
                //hash berechnen
                string s_checksum = FileHasher.GetMD5Hash(s_FileName).ToUpper();
                Console.WriteLine("Md5 of " + s_FileName + " is: " + s_checksum);
                // The comparison ignores case, so the ToUpper above only changes what is logged.
                if (String.Compare(s_checksum, s_Md5, true) == 0)
                {
                    Console.WriteLine("File is up to date!");
                    return true;
                }
                Console.WriteLine("File is not up to date!");
                return false;
            }
            catch (Exception e_other)
            {
                Console.WriteLine("Could not calculade md5 -> " + e_other.Message);
                return false;
            }
        }
        #endregion
        #region public methods
        /// <summary>
        /// Prüft die Versionen der deployten Files gegen den Releaseserver
        /// </summary>
        /// <returns>returnvalues</returns>
        public returnvalues Check_Updates()
        {
            bool b_update_available = false;
            DeploymentInfo di = null;
            try
            {
                // Fetches and parses the manifest; failures are mapped to return codes below
                // instead of being thrown.
                di = Get_DeploymentInfo();
            }
            catch (System.Net.WebException ex)
            {
                // Only DNS failure is treated as a connection error; HTTP errors, timeouts and
                // other WebException statuses return FILE_NOT_FOUND.
                if (ex.Status == System.Net.WebExceptionStatus.NameResolutionFailure)
                    return returnvalues.CONNECTION_ERROR;
                return returnvalues.FILE_NOT_FOUND;
            }
            catch
            {
                // Any other exception, including an XML deserialization error, also returns
                // FILE_NOT_FOUND.
                return returnvalues.FILE_NOT_FOUND;
            }
            // Stored before the product check, so GetDownloadLink returns the link even when the
            // manifest is for another product.
            _s_downloadlink = di.s_downloadlink;
            // The product name comparison is case-sensitive; a manifest for another product yields
            // NO_UPDATE_AVAILABLE.
            if (di.s_productname == _s_Productname)
            {
                // This loop neither checks the manifest format version nor calls IsValidLocation,
                // so it can count files that Update would skip.
                for (int i = 0; i < di.requiredfiles.Length; i++)
                {
                    RequiredFiles requiredfile = di.requiredfiles[i];
                    if (!CheckFileVersion(_s_ApplicationRootDirectory + requiredfile.s_location + requiredfile.s_name, requiredfile.s_md5))
                    {
                        b_update_available = true;
                        // Convert.ToBoolean accepts "true" or "false" in any letter case and
                        // treats null as false; other text throws a FormatException, which is not
                        // caught here and escapes Check_Updates.
                        if (Convert.ToBoolean(requiredfile.s_restart))
                        {
                            _b_restart_application = true;
                        }
                    }
                }
            }
            if (b_update_available)
                return returnvalues.UPDATE_AVAILABLE;
            return returnvalues.NO_UPDATE_AVAILABLE;
        }

        /// <summary>
        /// Returns the link from the last Check_Updates run, or null if none has run.
        /// </summary>
        public string GetDownloadLink()
        {
            return _s_downloadlink;
        }

        /// <summary>
        /// Applikation updaten
        /// </summary>
        public void UpdateAsync(bool b_self_update)
        {
            // Returns at once; Update runs on a pool thread, so every event is raised on that
            // thread, and WinForms handlers must marshal to the UI thread before touching
            // controls.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(WaitCallbackMethod), b_self_update);
        }

        /// <summary>
        /// Applikation updaten
        /// </summary>
        private void WaitCallbackMethod(object data)
        {
            // Unboxes the flag passed to QueueUserWorkItem.
            bool b_self_update = Convert.ToBoolean(data);
            try
            {
                Update(b_self_update);
            }
            catch (Exception e_other)
            {
                // Catching here stops an exception from Update, such as a failed manifest
                // download, from going unhandled on the pool thread, which would end the process.
                Console.WriteLine("Could not update -> " + e_other.Message);
                _b_update_failed = true;
                if (UpdateComplete != null)
                {
                    // Lets listeners learn that the run ended even when Update threw before
                    // raising UpdateComplete itself.
                    UpdateComplete(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Applikation updaten
        /// </summary>
        public void Update(bool b_self_update)
        {
            _b_update_failed = false;
            // Manifest errors are not caught here and propagate to the caller.
            DeploymentInfo di = Get_DeploymentInfo();

            // Only manifest format "0.1" is processed; any other value skips straight to
            // UpdateComplete, with update_failed left false.
            if (di.s_fileversion == "0.1")
            {
                if (di.s_productname == _s_Productname)
                {
                    // First pass: gathers the names of outdated files for StartUpdate, growing the
                    // array by one element for each file.
                    string[] files = new string[0];
                    long download_size = 0;
                    // Array mit zu prüfenden Dateien und deren Location anlegen
                    for (int i = 0; i < di.requiredfiles.Length; i++)
                    {
                        RequiredFiles requiredfile = di.requiredfiles[i];
                        if (!IsValidLocation(requiredfile))
                        {
                            Console.WriteLine("Invalid location for file " + requiredfile.s_name);
                            continue;
                        }
                        if (!CheckFileVersion(_s_ApplicationRootDirectory + requiredfile.s_location + requiredfile.s_name, requiredfile.s_md5))
                        {
                            Array.Resize<string>(ref files, files.Length + 1);
                            files[files.Length - 1] = requiredfile.s_name;
                            // Convert.ToInt64 treats a null Size as 0; non-numeric text throws a
                            // FormatException, which is not caught in this loop and aborts Update.
                            download_size += Convert.ToInt64(requiredfile.s_size);
                            // Creates the destination folder in advance so the later File.Move has
                            // a target directory.
                            if (!Directory.Exists(_s_ApplicationRootDirectory + requiredfile.s_location))
                            {
                                Directory.CreateDirectory(_s_ApplicationRootDirectory + requiredfile.s_location);
                            }
                        }
                    }
                    // Subscribers receive the outdated file names; the array is empty when every
                    // file is current.
                    if (StartUpdate != null)
                    {
                        StartUpdate(this, new DeploymentClientEventArgs(files));
                    }
                    // Second pass: each file is hashed again instead of reusing the first pass's
                    // result.
                    for (int i = 0; i < di.requiredfiles.Length; i++)
                    {
                        RequiredFiles requiredfile = di.requiredfiles[i];
                        if (!IsValidLocation(requiredfile))
                        {
                            Console.WriteLine("Invalid location for file " + requiredfile.s_name);
                            continue;
                        }
                        if (!CheckFileVersion(_s_ApplicationRootDirectory + requiredfile.s_location + requiredfile.s_name, requiredfile.s_md5))
                        {
                            // A new downloader is used for each file, and its progress is
                            // forwarded through fd_ProgressChanged.
                            FileDownloader fd = new FileDownloader();
                            fd.ProgressChanged += new DownloadProgressHandler(fd_ProgressChanged);
                            try
                            {
                                if (StartDownloadFile != null)
                                {
                                    StartDownloadFile(this, new DeploymentClientEventArgs(requiredfile.s_name));
                                }
                                // Removes an earlier staged copy before downloading again.
                                if (File.Exists(_s_ApplicationRootDirectory + @"\tmp\" + requiredfile.s_name))
                                {
                                    File.Delete(_s_ApplicationRootDirectory + @"\tmp\" + requiredfile.s_name);
                                }
                                fd.Download(_s_ReleaseServer + "/" + _s_Productname + "/" + requiredfile.s_version + "/" + requiredfile.s_name, _s_ApplicationRootDirectory + @"\tmp\" + requiredfile.s_name);
                                // On a hash mismatch the exception goes to the catch below, the
                                // installed file stays untouched and the staged copy is left in
                                // tmp.
                                if (!CheckFileVersion(_s_ApplicationRootDirectory + @"\tmp\" + requiredfile.s_name, requiredfile.s_md5))
                                {
                                    throw new InvalidDataException("Md5 of the downloaded file is wrong");
                                }

                                // Normal mode: delete the old file, then move the verified copy
                                // into place.
                                if (!b_self_update)
                                {
                                    // löscht die alte Version der Datei
                                    File.Delete(_s_ApplicationRootDirectory + requiredfile.s_location + requiredfile.s_name);
                                    File.Move(_s_ApplicationRootDirectory + @"\tmp\" + requiredfile.s_name, _s_ApplicationRootDirectory + requiredfile.s_location + requiredfile.s_name);
                                }
                                else
                                {
                                    // Self-update mode renames the current file to name + "_"
                                    // rather than deleting it, since Windows lets a loaded
                                    // executable or DLL be renamed but not deleted. Any older "_"
                                    // copy is removed first so the rename does not collide.
                                    File.Delete(_s_ApplicationRootDirectory + requiredfile.s_location + requiredfile.s_name + "_");
                                    if (File.Exists(_s_ApplicationRootDirectory + requiredfile.s_location + requiredfile.s_name))
                                    {
                                        File.Move(_s_ApplicationRootDirectory + requiredfile.s_location + requiredfile.s_name, _s_ApplicationRootDirectory + requiredfile.s_location + requiredfile.s_name + "_");
                                    }
                                    File.Move(_s_ApplicationRootDirectory + @"\tmp\" + requiredfile.s_name, _s_ApplicationRootDirectory + requiredfile.s_location + requiredfile.s_name);
                                }

                            }
                            catch (Exception e_other)
                            {
                                // The failure is logged and flagged, and the loop continues with
                                // the next file.
                                Console.WriteLine("Could not download file " + requiredfile.s_name + " ->" + e_other.Message);
                                _b_update_failed = true;
                            }
                        }
                        else
                        {
                            Console.WriteLine("File " + requiredfile.s_name + " is up to date!");
                        }
                    }
                }
                else
                {
                    Console.WriteLine("This file was not made for " + di.s_productname);
                }
            }
            else
            {
                Console.WriteLine("Could not handle file version " + di.s_fileversion);
            }
            // Raised on every path that gets here, including a skipped format version or product
            // mismatch.
            if (UpdateComplete != null)
            {
                UpdateComplete(this, new EventArgs());
            }
        }

        /// <summary>
        /// Ereignis wenn sich der Download des Files geändert hat
        /// </summary>
        void fd_ProgressChanged(object sender, DownloadEventArgs e)
        {
            if (DownloadStateChanged != null)
            {
                // Percentage truncated to an int: 512 of 2048 bytes gives 25. A TotalFileSize of 0
                // gives a non-finite double, whose int cast has no meaningful value.
                double d_percent_done = (Convert.ToDouble(e.CurrentFileSize) / Convert.ToDouble(e.TotalFileSize) * 100);
                DownloadStateChanged(this, new DeploymentClientEventArgs((int)d_percent_done));
            }
        }

        #endregion
    }
}
