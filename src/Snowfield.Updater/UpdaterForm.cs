/*
 * A window that reads a JSON release list from the configured UpdateUrl, compares its "windows"
 * entry with the installed snowfield.exe file version, shows the "frontend" entry for information,
 * and can download and install the client package. Check must run before Install: it stores the
 * "windows" object in the release field, which Install reads for url and sha256, and it is the
 * only method here that enables the install button. Install downloads a zip into the update
 * folder, checks its SHA-256, extracts it to a new staging folder, stops running snowfield
 * processes and copies the staging files over the install folder. It then starts the client and
 * closes. The static helpers keep no form state.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace Snowfield.Updater
{
    internal sealed class UpdaterForm : Form
    {
        /// <summary>
        /// The update folder and snowfield.exe are taken from the folder the updater itself runs
        /// from, so updates are written over the updater's own folder.
        /// </summary>
        static readonly string InstallDir = AppDomain.CurrentDomain.BaseDirectory;
        internal static readonly string UpdateDir = Path.Combine(InstallDir, "update");
        static readonly string ExePath = Path.Combine(InstallDir, "snowfield.exe");

        static UiText T { get { return UiText.Current; } }

        internal readonly Label ClientStatus = new Label();
        readonly Label frontendStatus = new Label();
        internal readonly Label Status = new Label();
        internal readonly Button InstallButton = new Button();
        /// <summary>
        /// The "windows" object from the last Check. It is null before any Check, and also when the
        /// list had no such entry; Install then finds no url.
        /// </summary>
        Dictionary<string, object> release;

        internal UpdaterForm()
        {
            Text = T.WindowTitle;
            ClientSize = new Size(480, 200);
            Place(new Label { Font = new Font(Font, FontStyle.Bold) }, T.Header, 12, 12, 456);
            string installed = InstalledVersion();
            Place(new Label(), string.Format(T.InstalledClient, string.IsNullOrEmpty(installed) ? "-" : installed), 12, 40, 456);
            Place(new Label(), T.ClientLabel, 12, 68, 100);
            Place(ClientStatus, "", 112, 68, 356);
            Place(new Label(), T.FrontendLabel, 12, 96, 100);
            Place(frontendStatus, "", 112, 96, 356);
            Place(Status, T.ClickCheck, 12, 124, 456);
            Place(new Button(), T.CheckButton, 12, 160, 148).Click += async delegate { await Check(); };
            Place(InstallButton, T.InstallButton, 166, 160, 148).Click += async delegate { await Install(); };
            Place(new Button(), T.LaunchButton, 320, 160, 148).Click += delegate { Launch(); };
            InstallButton.Enabled = false;
            // With mnemonics off, an ampersand in the button text is shown as written instead of
            // marking an access key.
            InstallButton.UseMnemonic = false;
        }

        /// <summary>
        /// Every control gets the same 24-pixel height. The control is returned so a caller can
        /// attach a Click handler in the same expression.
        /// </summary>
        Control Place(Control control, string text, int x, int y, int width)
        {
            control.Text = text;
            control.SetBounds(x, y, width, 24);
            Controls.Add(control);
            return control;
        }

        static string InstalledVersion()
        {
            // Null when the exe is absent. FileVersion can also be null if the exe carries no
            // version resource; either case counts as "not installed" below.
            return File.Exists(ExePath) ? FileVersionInfo.GetVersionInfo(ExePath).FileVersion : null;
        }

        /// <summary>
        /// A null map or a missing key both give null, so lookups on a null release need no
        /// separate check.
        /// </summary>
        static object Get(Dictionary<string, object> map, string key)
        {
            object value;
            return map != null && map.TryGetValue(key, out value) ? value : null;
        }

        internal async Task Check()
        {
            Status.Text = T.Checking;
            // The button stays off for the whole check and is turned on again only when a newer
            // client is found.
            InstallButton.Enabled = false;
            try
            {
                string json;
                using (var web = new WebClient { Encoding = Encoding.UTF8 })
                {
                    json = await web.DownloadStringTaskAsync(ConfigurationManager.AppSettings["UpdateUrl"]);
                }
                // Malformed JSON, or JSON whose top level is not an object, throws here and lands
                // in the catch below.
                var list = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
                release = Get(list, "windows") as Dictionary<string, object>;
                var frontend = Get(list, "frontend") as Dictionary<string, object>;
                frontendStatus.Text = frontend == null ? T.NoFrontendRelease : Get(frontend, "version") + " · " + T.FrontendAutoUpdate;
                string version = Get(release, "version") as string;
                string installed = InstalledVersion();
                if (release == null)
                {
                    ClientStatus.Text = Status.Text = T.NoWindowsRelease;
                }
                else if (string.IsNullOrEmpty(installed) || new Version(version) > new Version(installed))
                {
                    // Size is in bytes: 1572864 / 1048576 gives "1.5 MB". A missing size converts
                    // to 0 and shows "0.0 MB".
                    ClientStatus.Text = string.Format(T.UpdateAvailable, version,
                        string.Format("{0:0.0} MB", Convert.ToDouble(Get(release, "size")) / 1048576))
                        + (true.Equals(Get(release, "mandatory")) ? T.Mandatory : "");
                    Status.Text = T.ClientUpdateFound;
                    InstallButton.Enabled = true;
                }
                else
                {
                    ClientStatus.Text = string.Format(T.UpToDate, version);
                    Status.Text = T.ClientUpToDate;
                }
            }
            catch (Exception ex)
            {
                Status.Text = T.CheckFailed + ex.Message;
            }
        }

        internal async Task Install()
        {
            string url = Get(release, "url") as string;
            string sha256 = Get(release, "sha256") as string;
            // With no release, both values are null, so Install called before a successful Check
            // stops here. Only https URLs are accepted.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(sha256)
                || !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                Status.Text = T.IncompletePackage;
                return;
            }
            Status.Text = T.Downloading;
            // One fixed file name, so each download overwrites the previous one.
            string zipPath = Path.Combine(UpdateDir, "snowfield-update.zip");
            try
            {
                Directory.CreateDirectory(UpdateDir);
                using (var web = new WebClient())
                {
                    await web.DownloadFileTaskAsync(url, zipPath);
                }
            }
            catch (Exception ex)
            {
                Status.Text = T.DownloadFailed + ex.Message;
                return;
            }
            try
            {
                // Sha256File yields lowercase hex; comparing without case accepts an uppercase
                // hash from the list. A mismatching file is deleted before returning.
                if (!string.Equals(Sha256File(zipPath), sha256, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(zipPath);
                    Status.Text = T.ShaFailed;
                    return;
                }
                Status.Text = T.ClosingInstalling;
                // Extraction, waiting for the client to exit, and copying all run off the UI
                // thread. Labels are only changed before and after this block.
                await Task.Run(() =>
                {
                    // The tick-count suffix gives each run its own staging folder.
                    // ExtractToDirectory fails when a file it writes already exists.
                    string staging = Path.Combine(UpdateDir, "staging-" + Environment.TickCount);
                    ZipFile.ExtractToDirectory(zipPath, staging);
                    // Extraction comes before stopping, so a damaged zip fails while the client
                    // keeps running. Stopping comes before copying, because the running exe's
                    // files are locked.
                    StopRunningApp();
                    Overlay(staging);
                    File.Delete(zipPath);
                });
                Status.Text = T.InstalledStarting;
                // If the package left no snowfield.exe, StartApp throws. That shows as an install
                // failure after the files were already copied.
                StartApp();
                Close();
            }
            catch (Exception ex)
            {
                Status.Text = T.InstallFailed + ex.Message;
            }
        }

        void Launch()
        {
            try
            {
                StartApp();
                Close();
            }
            catch (FileNotFoundException)
            {
                Status.Text = T.MissingExe;
            }
        }

        internal static string Sha256File(string path)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
            {
                // BitConverter gives "AB-CD-..."; dropping the dashes and lowercasing leaves 64
                // lowercase hex characters.
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        internal static void StopRunningApp()
        {
            // Each process named "snowfield" is asked to close its main window, then polled every
            // 100 ms up to 100 times, about 10 seconds. The first one still running throws, and
            // processes after it are not asked.
            foreach (Process process in Process.GetProcessesByName("snowfield"))
            {
                process.CloseMainWindow();
                for (int i = 0; i < 100 && !process.HasExited; i++)
                {
                    Thread.Sleep(100);
                }
                if (!process.HasExited)
                {
                    throw new InvalidOperationException(T.StillRunning);
                }
            }
        }

        internal static void Overlay(string staging)
        {
            foreach (string file in Directory.GetFiles(staging, "*", SearchOption.AllDirectories))
            {
                // The path relative to staging is reused under InstallDir:
                // ".../staging-5/data/test.txt" becomes "data/test.txt" in the install folder.
                string target = Path.Combine(InstallDir, file.Substring(staging.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // Existing files are overwritten. Files in the install folder that the package
                // lacks are left in place.
                File.Copy(file, target, true);
            }
            // Staging is removed only after every copy succeeded; a failed copy leaves it behind.
            Directory.Delete(staging, true);
        }

        internal static void StartApp()
        {
            if (!File.Exists(ExePath))
            {
                throw new FileNotFoundException(T.MissingExe, ExePath);
            }
            // With UseShellExecute off, the exe is started directly, with the install folder as
            // its working directory.
            Process.Start(new ProcessStartInfo(ExePath) { WorkingDirectory = InstallDir, UseShellExecute = false });
        }
    }
}
