/*
 * Keeps the installer executable in the startup folder present and current, and starts an update
 * when the server reports a different version of the running executable. When Run is called with
 * timer set, it acts only once per 601 calls, using the say counter. Run asks the fileinfo
 * endpoint for pipe-separated records, in which index 2 is the version. downloadFileStart fetches
 * file contents from the getfile endpoint as comma-separated byte values. readUrlData turns every
 * network failure into an empty string, which callers treat as no answer. Every route that starts
 * the installer then ends the process with Environment.Exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Linq;

namespace AldaVan.Classes
{
    public class clsUpdate 
    {
        public class myFileInfo
        {
            public string FileName = "";
            public string Folder = "";
            public string Size = "";
            public string Version = "";
            public bool IsExe = false;
        }
        public Main owner;
        /// <summary>
        /// The base address comes from the GuncellemeURL application setting, with a built-in
        /// default when the setting is missing. downloadURL appends the getfile endpoint to the
        /// same base, so the two must be changed together.
        /// </summary>
        private string ServiceURL = System.Configuration.ConfigurationManager.AppSettings["GuncellemeURL"] ?? "https://updates.example/appupdate/aldavan_install/";
        private string downloadURL = (System.Configuration.ConfigurationManager.AppSettings["GuncellemeURL"] ?? "https://updates.example/appupdate/aldavan_install/") + "getfile.php?file=";
        private int say = 0;
        private int limit = 0;
        public clsUpdate(Main _owner)
        {
            owner = _owner;
            // With limit at 600, timer calls 1 to 600 only raise say from 0 to 600 and return.
            // Call 601 finds say equal to limit and runs the check, after which say goes back to
            // 0.
            limit = 600;
        }

        public void Run(string currentParola = "", bool timer = false)
        {
            if (timer)
            {
                if (say < limit)
                {
                    say++;
                    return;
                }
            }
            // Any call that gets here, including every non-timer call, restarts the countdown.
            say = 0;
            // Strips the .vshost suffix so the version lookup further down uses the real
            // executable file name.
            string currentProcessName = Process.GetCurrentProcess().ProcessName.Replace(".vshost", "");

            // Returns before any update step when the startup path contains this fixed folder
            // path.
            if (Application.StartupPath.IndexOf(@"C:\Project\C#\SYVORIA\AldaVan") > -1) return;

            if (File.Exists(Application.StartupPath + @"\AldaVanexeconfig.rar_Yeni")) File.Delete(Application.StartupPath + @"\AldaVanexeconfig.rar_Yeni");
            // Restores the application config file from its stored copy only when the live one is
            // missing, then removes the copy, with a 500 ms pause between the copy and the delete.
            if (File.Exists(Application.StartupPath + @"\AldaVanexeconfig.rar") && !File.Exists(Application.StartupPath + @"\AldaVan.exe.config"))
            {
                File.Copy(Application.StartupPath + @"\AldaVanexeconfig.rar", Application.StartupPath + @"\AldaVan.exe.config");
                Thread.Sleep(500);
                File.Delete(Application.StartupPath + @"\AldaVanexeconfig.rar");
            }
            if (!File.Exists(Application.StartupPath + @"\SYVORIA_Installer.exe")) downloadFileStart(new myFileInfo { FileName = "SYVORIA_Installer.exe", Folder = "/", IsExe = true }); else
            {
                if (File.Exists(Application.StartupPath + @"\SYVORIA_Installer.exe_new"))
                {
                    /* Eğer SYVORIA_Installer_new var ise SYVORIA_Installer.exeyi sil ve _new ile değiştir ve _new sil. */
                    File.Delete(Application.StartupPath + @"\SYVORIA_Installer.exe");
                    Thread.Sleep(500);
                    File.Copy(Application.StartupPath + @"\SYVORIA_Installer.exe_new", Application.StartupPath + @"\SYVORIA_Installer.exe");
                    Thread.Sleep(500);
                    File.Delete(Application.StartupPath + @"\SYVORIA_Installer.exe_new");
                    Thread.Sleep(500);
                    /* Şimdi çalıştır ve AldaVan kapat */
                    owner.ExecuteProcess(Application.StartupPath + @"\SYVORIA_Installer.exe", "", ProcessWindowStyle.Normal, "");
                    Environment.Exit(0);
                }
                else
                {
                    // The installer file exists on this branch, so reading its version info does
                    // not fail for a missing file.
                    FileVersionInfo currentInfo = FileVersionInfo.GetVersionInfo(Application.StartupPath + @"\SYVORIA_Installer.exe");
                    if (currentInfo != null)
                    {
                        string document = readUrlData(ServiceURL + "fileinfo.php?file=SYVORIA_Installer.exe");
                        if (document != "" && document != "nofile")
                        {
                            string[] alanlar = document.Split('|');
                            /* Eğer versiyon farklı ise SYVORIA_reinstall dosyası oluştur. */
                            if (alanlar[2] != currentInfo.FileVersion)
                            {
                                File.WriteAllText(Application.StartupPath + @"\reinstall.info", "SYVORIA REINSTALL");
                                File.Delete(Application.StartupPath + @"\SYVORIA_Installer.exe");
                                // If the download fails, readUrlData yields an empty string and
                                // nothing is written. The existence check below is then false, and
                                // Run goes on to the program version check without an installer
                                // file.
                                downloadFileStart(new myFileInfo { FileName = "SYVORIA_Installer.exe", Folder = "/", IsExe = true });// indir.
                                /* İndirildiyse şimdi çalıştır ve AldaVan kapat */
                                if (File.Exists(Application.StartupPath + @"\SYVORIA_Installer.exe"))
                                {
                                    owner.ExecuteProcess(Application.StartupPath + @"\SYVORIA_Installer.exe", "", ProcessWindowStyle.Normal,"");
                                    Environment.Exit(0);
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            bool isUpdate = false;
            List<myFileInfo> files = getFilesNameWeb();
            if (files.Count > 0)
            {
                // Only the first record is compared, and only when it carries a version; an empty
                // or nofile reply leaves isUpdate false.
                if (files[0].Version != "")
                {
                    FileVersionInfo currentInfo = FileVersionInfo.GetVersionInfo(Application.StartupPath + @"\" + currentProcessName + ".exe");
                    if (currentInfo != null)
                    {
                        isUpdate = (currentInfo.FileVersion != files[0].Version);
                    }
                }
            }

            if (isUpdate)
            {
                // A non-empty password is protected with DPAPI under CurrentUser scope and written
                // as Base64, so only the same Windows user account can unprotect it. An empty
                // password writes no file.
                if (currentParola != "")
                {
                    string dosyaTemp = Application.StartupPath + @"\tempsession.dehakey";
                    StreamWriter swDosyaYaz = new StreamWriter(dosyaTemp);
                    swDosyaYaz.WriteLine(Convert.ToBase64String(ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(currentParola), null, DataProtectionScope.CurrentUser)));
                    swDosyaYaz.Close();
                    swDosyaYaz = null;
                }
                restartLogSave("startUpdate");
                owner.ExecuteProcess(Application.StartupPath + @"\SYVORIA_Installer.exe", "", ProcessWindowStyle.Normal, "");
                Environment.Exit(0);
                owner.killProcess(currentProcessName);
            }
        }
        public void restartLogSave(string functionName)
        {
            string dosyaName = Application.StartupPath + "\\restart.log";
            string icerik = "";
            if (File.Exists(dosyaName))
            {
                icerik = File.ReadAllText(dosyaName);
            }
            // Prepends the newest entry and rewrites the whole file, so the log reads newest
            // first; a startUpdate call puts the current time followed by - startUpdate above all
            // older lines.
            icerik = DateTime.Now.ToString() + " - " + functionName + Environment.NewLine + icerik;
            StreamWriter swYaz = new StreamWriter(dosyaName);
            swYaz.WriteLine(icerik);
            swYaz.Close();
            swYaz = null;
        }
        private List<myFileInfo> getFilesNameWeb()
        {
            List<myFileInfo> returnData = new List<myFileInfo>();
            try
            {
                string downloadURL = ServiceURL + "fileinfo.php?file=AldaVan.exe";

                string responseData = readUrlData(downloadURL);
                if (responseData != "" && responseData != "nofile")
                {
                    string[] arr = responseData.Split('~');
                    if (arr.Length > 0)
                    {
                        for (int i = 0; i < arr.Length; i++)
                        {
                            string[] alanlar = arr[i].Split('|');
                            if (alanlar.Length > 0)
                            {
                                string[] klasorler = alanlar[0].Split('/');
                                string foldersFull = "";
                                if (klasorler.Length > 1)
                                {
                                    // Joins all segments but the last, each followed by /, so a
                                    // bare file name gets an empty Folder.
                                    for (int j = 0; j < klasorler.Length - 1; j++)
                                    {
                                        foldersFull += klasorler[j] + "/";
                                    }
                                }
                                // IsExe compares the last three characters case-insensitively, so
                                // Tool.EXE also counts as an executable.
                                returnData.Add(new myFileInfo { FileName = klasorler[klasorler.Length - 1], Folder = foldersFull, Size = alanlar[1], Version = alanlar[2], IsExe = (alanlar[0].ToLower().Substring(alanlar[0].Length - 3, 3) == "exe") });
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            return returnData;
        }
        private void downloadFileStart(myFileInfo file, bool isInstallerProject = false)
        {
            string downloadURL = this.downloadURL + file.Folder + file.FileName;

            string returnData = readUrlData(downloadURL);
            if (returnData != "")
            {
                // The body is a comma list of decimal byte values: 12, 34, 255 becomes the bytes
                // 12, 34 and 255. A value outside 0 to 255, or a non-number, makes byte.Parse
                // throw, and this method does not catch that exception.
                string[] arr = returnData.Replace(" ", "").Split(',');
                byte[] bytes = arr.Select(byte.Parse).ToArray();
                string saveFile = Application.StartupPath + file.Folder.Replace("/", @"\") + file.FileName;

                // Creates missing folders one segment at a time, skipping the empty segments that
                // leading and trailing slashes produce, so the root folder / creates nothing.
                string[] klasorler = file.Folder.Split('/');
                if (klasorler.Length > 0)
                {
                    string klasorYolu = "";
                    for (int j = 0; j < klasorler.Length; j++)
                    {
                        if (klasorler[j] != "")
                        {
                            klasorYolu += (klasorYolu != "" ? @"\" : "") + klasorler[j];
                            if (!Directory.Exists(Application.StartupPath + klasorYolu))
                            {
                                Directory.CreateDirectory(Application.StartupPath + klasorYolu);
                            }
                        }
                    }
                }

                // With isInstallerProject set, the bytes go to a _new file, which the swap branch
                // in Run picks up on a later call.
                File.WriteAllBytes(saveFile + (isInstallerProject ? "_new" : ""), bytes);
            }
        }
        /// <summary>
        /// Reads the whole response body as text. Any exception, whether from connecting, an HTTP
        /// error status or reading, yields an empty string.
        /// </summary>
        private string readUrlData(string URL)
        {
            string data = "";
            try
            {
                WebRequest request = WebRequest.Create(URL);
                WebResponse response = request.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream());
                data = reader.ReadToEnd();

            }
            catch (Exception)
            {}
            return data;
        }
    }
}
