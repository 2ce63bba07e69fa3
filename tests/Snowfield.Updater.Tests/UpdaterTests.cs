/*
 * xUnit tests that drive UpdaterForm and LocalInstaller directly, without showing the window.
 * Checked writes a release list to the fixed Releases path and runs Check. The last test deletes
 * that file and expects the check to fail, so these tests rely on UpdateUrl reading it. Within
 * bounds every awaited call to 30 seconds.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Snowfield.Updater
{
    public class UpdaterTests
    {
        const string Releases = "/tmp/snowfield-updater-tests.json";

        static UiText T { get { return UiText.Current; } }

        public UpdaterTests()
        {
            // The window's awaits go on without a message loop: the tests have none.
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        [Fact]
        public async Task LocalInstallLaysThePackageOverTheInstallFolder()
        {
            string installDir = AppDomain.CurrentDomain.BaseDirectory;
            // /bin/true stands as snowfield.exe, so the install folder has a client to start.
            File.Copy("/bin/true", Path.Combine(installDir, "snowfield.exe"), true);
            string work = Path.Combine(Path.GetTempPath(), "snowfield-test-" + Guid.NewGuid());
            Directory.CreateDirectory(work);
            string zip = Path.Combine(work, "snowfield.zip");
            string content = Guid.NewGuid().ToString();
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("data/test.txt").Open()))
                {
                    writer.Write(content);
                }
            }
            // The hash stays uppercase, so the installer must compare hashes without regard to
            // case.
            string sha256 = BitConverter.ToString(SHA256.Create().ComputeHash(File.ReadAllBytes(zip))).Replace("-", "");
            string[] args = { "--install-local", zip, "--sha256", sha256, "--work-dir", work };
            await Within(Task.Run(() => LocalInstaller.Run(args)));
            Assert.Equal(content, File.ReadAllText(Path.Combine(installDir, "data", "test.txt")));
            // A finished install deletes the zip and ends the log with "install-local done".
            Assert.False(File.Exists(zip));
            Assert.EndsWith("install-local done", File.ReadAllLines(Path.Combine(work, "updater.log")).Last());
        }

        [Fact]
        public async Task CheckShowsTheClientUpdate()
        {
            var form = await Checked("{\"windows\": {\"version\": \"99.0\", \"url\": \"https://localhost/a.zip\", \"sha256\": \"ab\", \"size\": 1572864, \"mandatory\": true}}");
            // Size 1572864 bytes divides to exactly "1.5 MB", and mandatory true appends the
            // Mandatory text.
            Assert.Equal(string.Format(T.UpdateAvailable, "99.0", "1.5 MB") + T.Mandatory, form.ClientStatus.Text);
            Assert.Equal(T.ClientUpdateFound, form.Status.Text);
            Assert.True(form.InstallButton.Enabled);
        }

        [Fact]
        public async Task InstallRefusesAPackageThatIsNotHttps()
        {
            // The plain-http URL fails the https check before any download. The dummy hash never
            // gets compared.
            var form = await Checked("{\"windows\": {\"version\": \"99.0\", \"url\": \"http://localhost/a.zip\", \"sha256\": \"ab\", \"size\": 1}}");
            await Within(form.Install());
            Assert.Equal(T.IncompletePackage, form.Status.Text);
        }

        [Fact]
        public async Task CheckReportsMissingReleasesAndFailures()
        {
            // "{}" has no "windows" key, so release stays null and the button stays disabled.
            var form = await Checked("{}");
            Assert.Equal(T.NoWindowsRelease, form.ClientStatus.Text);
            Assert.False(form.InstallButton.Enabled);
            File.Delete(Releases);
            await Within(form.Check());
            Assert.StartsWith(T.CheckFailed, form.Status.Text);
        }

        static async Task<UpdaterForm> Checked(string releases)
        {
            File.WriteAllText(Releases, releases);
            var form = new UpdaterForm();
            await Within(form.Check());
            return form;
        }

        static async Task Within(Task task)
        {
            // WhenAny returns whichever task finishes first; if the 30-second delay wins,
            // Assert.Same fails. A task that faulted still counts as finished, because WhenAny
            // does not rethrow.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(30000)));
        }
    }
}
