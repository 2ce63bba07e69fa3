/*
 * Installs a downloaded update zip from the command line: it reads the --install-local, --sha256
 * and --work-dir arguments, checks that the zip exists, and, if a hash was given, that it matches.
 * It then extracts the zip into a new staging folder under the work directory. Next it calls
 * UpdaterForm.StopRunningApp, then Overlay on that folder, deletes the zip, and calls StartApp.
 * Each step goes to updater.log, and failures are also shown to the user in a message box.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace Snowfield.Updater
{
    internal static class LocalInstaller
    {
        /// <summary>
        /// T reads UiText.Current on every use, so any UiText.Refresh applies to the next message.
        /// </summary>
        static UiText T { get { return UiText.Current; } }

        internal static void Run(string[] args)
        {
            string zipPath = Arg(args, "--install-local");
            string expected = Arg(args, "--sha256");
            string workDir = Arg(args, "--work-dir");
            // Without --work-dir, the log and the staging folders go to UpdaterForm.UpdateDir.
            if (string.IsNullOrEmpty(workDir))
            {
                workDir = UpdaterForm.UpdateDir;
            }
            // A creation error is ignored here; Log swallows its own errors, so the user still
            // reaches the message box.
            try
            {
                Directory.CreateDirectory(workDir);
            }
            catch (Exception)
            {
            }
            if (string.IsNullOrEmpty(zipPath) || !File.Exists(zipPath))
            {
                Fail(workDir, string.Format(T.MissingPackage, zipPath ?? "(not provided)"));
                return;
            }
            try
            {
                // An empty or absent --sha256 skips the check, and the hex comparison ignores
                // case; only a hash mismatch deletes the zip.
                if (!string.IsNullOrEmpty(expected)
                    && !string.Equals(UpdaterForm.Sha256File(zipPath), expected, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(zipPath);
                    Fail(workDir, T.ShaFailed);
                    return;
                }
                Log(workDir, "install-local begin " + zipPath);
                // The tick-count suffix makes a new folder name per run; any folder with that name
                // is removed first so extraction starts empty.
                string staging = Path.Combine(workDir, "staging-" + Environment.TickCount);
                if (Directory.Exists(staging))
                {
                    Directory.Delete(staging, true);
                }
                ZipFile.ExtractToDirectory(zipPath, staging);
                UpdaterForm.StopRunningApp();
                UpdaterForm.Overlay(staging);
                // Failing to delete the zip is only logged; the app is still started.
                try
                {
                    File.Delete(zipPath);
                }
                catch (Exception ex)
                {
                    Log(workDir, "zip delete: " + ex.Message);
                }
                UpdaterForm.StartApp();
                Log(workDir, "install-local done");
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, but the user sees only its message.
                Log(workDir, "install-local failed: " + ex);
                Fail(workDir, string.Format(T.InstallFailedKeep, ex.Message));
            }
        }

        /// <summary>
        /// Returns the item after the first case-insensitive match of name, e.g. for
        /// ["--sha256","ab","--work-dir"] it gives "ab" for --sha256 but null for --work-dir, which
        /// has no following value.
        /// </summary>
        static string Arg(string[] args, string name)
        {
            if (args == null)
            {
                return null;
            }
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return args[i + 1];
                }
            }
            return null;
        }

        static void Fail(string workDir, string message)
        {
            // Newlines are flattened so each error stays on one log line; the message box keeps
            // them.
            Log(workDir, "install-local error: " + message.Replace("\n", " "));
            MessageBox.Show(message, UiText.Current.UpdateErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        static void Log(string workDir, string message)
        {
            try
            {
                File.AppendAllText(Path.Combine(workDir, "updater.log"),
                    DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
