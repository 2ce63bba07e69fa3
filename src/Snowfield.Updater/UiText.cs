/*
 * Holds the updater's user-facing strings in three fixed tables (Simplified Chinese, Traditional
 * Chinese, English) and picks one from the current UI culture. Current is set once at type
 * initialization and replaced only by Refresh. Callers such as LocalInstaller read Current each
 * time they need a string, so a refresh changes later messages but not text already shown. Some
 * entries are composite format strings with {0} or {1} placeholders that callers fill through
 * string.Format.
 */
using System;
using System.Globalization;

namespace Snowfield.Updater
{
    /// <summary>
    /// One instance per language; every table must set every field, since a field left out stays
    /// null.
    /// </summary>
    internal sealed class UiText
    {
        public string WindowTitle;
        public string Header;
        /// <summary>
        /// Format strings with placeholders here, UpdateAvailable, MissingPackage and
        /// InstallFailedKeep must keep the same placeholder numbers in all three tables, or
        /// string.Format throws or drops values.
        /// </summary>
        public string InstalledClient;
        public string ClientLabel;
        public string FrontendLabel;
        public string ClickCheck;
        public string CheckButton;
        public string InstallButton;
        public string LaunchButton;
        public string Checking;
        /// <summary>
        /// CheckFailed, DownloadFailed and InstallFailed have no placeholder and end in a colon or
        /// colon-space, so any detail must be appended after them.
        /// </summary>
        public string CheckFailed;
        public string NoWindowsRelease;
        public string UpdateAvailable;
        public string Mandatory;
        public string UpToDate;
        public string ClientUpdateFound;
        public string ClientUpToDate;
        public string FrontendAutoUpdate;
        public string NoFrontendRelease;
        public string IncompletePackage;
        public string Downloading;
        public string DownloadFailed;
        public string InstallFailed;
        public string ClosingInstalling;
        public string InstalledStarting;
        public string StillRunning;
        public string MissingExe;
        /// <summary>
        /// MissingPackage and InstallFailedKeep contain newlines; LocalInstaller.Fail flattens them
        /// for its log but shows them as-is in the message box.
        /// </summary>
        public string MissingPackage;
        public string ShaFailed;
        public string InstallFailedKeep;
        public string UpdateErrorTitle;

        public static void Refresh()
        {
            // Re-runs detection and swaps the shared instance, e.g. after the thread's UI culture
            // has been changed.
            Current = Detect();
        }

        public static UiText Detect()
        {
            // Underscores are turned into hyphens so both separator styles match the checks below.
            string name = CultureInfo.CurrentUICulture.Name.Replace('_', '-');
            // Any culture not starting with "zh" gets English, including the invariant culture,
            // whose name is empty.
            if (!name.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
            {
                return En;
            }
            // Substring checks cover region and script forms: "zh-TW", "zh-HK", "zh-MO" and
            // "zh-Hant-HK" give Traditional, while "zh-CN", "zh-SG" and "zh-Hans" fall through to
            // Simplified.
            if (name.IndexOf("TW", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("HK", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("MO", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Hant", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return ZhTw;
            }
            return ZhCn;
        }

        /// <summary>
        /// Simplified Chinese table; also used for a bare "zh".
        /// </summary>
        static readonly UiText ZhCn = new UiText
        {
            WindowTitle = "Snowfield 更新",
            Header = "Snowfield 更新",
            InstalledClient = "已安装客户端 {0}",
            ClientLabel = "客户端",
            FrontendLabel = "界面资源",
            ClickCheck = "点击“检查更新”。",
            CheckButton = "检查更新",
            InstallButton = "下载并安装",
            LaunchButton = "启动 Snowfield",
            Checking = "正在检查更新…",
            CheckFailed = "检查失败：",
            NoWindowsRelease = "服务器未发布 Windows 版本",
            UpdateAvailable = "可更新 → {0} ({1})",
            Mandatory = " · 必须更新",
            UpToDate = "已是最新 {0}",
            ClientUpdateFound = "发现客户端更新。",
            ClientUpToDate = "客户端已是最新。",
            FrontendAutoUpdate = "界面资源由应用在后台自动热更新。",
            NoFrontendRelease = "服务器未发布界面资源",
            IncompletePackage = "更新包信息不完整或不是 https 地址。",
            Downloading = "正在下载更新…",
            DownloadFailed = "下载失败：",
            InstallFailed = "安装失败：",
            ClosingInstalling = "正在关闭应用并安装…",
            InstalledStarting = "安装完成，正在启动…",
            StillRunning = "应用仍在运行，请先手动关闭后再试。",
            MissingExe = "找不到 snowfield.exe。",
            MissingPackage = "找不到已下载的更新包：\n{0}",
            ShaFailed = "更新包 sha256 校验失败，已删除。",
            InstallFailedKeep = "安装失败：{0}\n\n更新包已保留，可稍后重试。",
            UpdateErrorTitle = "Snowfield 更新",
        };

        /// <summary>
        /// Traditional Chinese table; its entries mirror ZhCn one for one.
        /// </summary>
        static readonly UiText ZhTw = new UiText
        {
            WindowTitle = "Snowfield 更新",
            Header = "Snowfield 更新",
            InstalledClient = "已安裝用戶端 {0}",
            ClientLabel = "用戶端",
            FrontendLabel = "介面資源",
            ClickCheck = "點擊「檢查更新」。",
            CheckButton = "檢查更新",
            InstallButton = "下載並安裝",
            LaunchButton = "啟動 Snowfield",
            Checking = "正在檢查更新…",
            CheckFailed = "檢查失敗：",
            NoWindowsRelease = "伺服器未發布 Windows 版本",
            UpdateAvailable = "可更新 → {0} ({1})",
            Mandatory = " · 必須更新",
            UpToDate = "已是最新 {0}",
            ClientUpdateFound = "發現用戶端更新。",
            ClientUpToDate = "用戶端已是最新。",
            FrontendAutoUpdate = "介面資源由應用程式在背景自動熱更新。",
            NoFrontendRelease = "伺服器未發布介面資源",
            IncompletePackage = "更新包資訊不完整或不是 https 位址。",
            Downloading = "正在下載更新…",
            DownloadFailed = "下載失敗：",
            InstallFailed = "安裝失敗：",
            ClosingInstalling = "正在關閉應用程式並安裝…",
            InstalledStarting = "安裝完成，正在啟動…",
            StillRunning = "應用程式仍在執行，請先手動關閉後再試。",
            MissingExe = "找不到 snowfield.exe。",
            MissingPackage = "找不到已下載的更新包：\n{0}",
            ShaFailed = "更新包 sha256 校驗失敗，已刪除。",
            InstallFailedKeep = "安裝失敗：{0}\n\n更新包已保留，可稍後重試。",
            UpdateErrorTitle = "Snowfield 更新",
        };

        /// <summary>
        /// English fallback table for every non-Chinese culture.
        /// </summary>
        static readonly UiText En = new UiText
        {
            WindowTitle = "Snowfield Update",
            Header = "Snowfield Update",
            InstalledClient = "Installed client {0}",
            ClientLabel = "Client",
            FrontendLabel = "Interface",
            ClickCheck = "Click “Check for updates”.",
            CheckButton = "Check for updates",
            InstallButton = "Download & install",
            LaunchButton = "Launch Snowfield",
            Checking = "Checking for updates…",
            CheckFailed = "Check failed: ",
            NoWindowsRelease = "No Windows release is published",
            UpdateAvailable = "Update → {0} ({1})",
            Mandatory = " · required",
            UpToDate = "Up to date {0}",
            ClientUpdateFound = "Client update available.",
            ClientUpToDate = "Client is up to date.",
            FrontendAutoUpdate = "Interface resources hot-update in the background.",
            NoFrontendRelease = "No interface release is published",
            IncompletePackage = "The update package is incomplete or not an https URL.",
            Downloading = "Downloading update…",
            DownloadFailed = "Download failed: ",
            InstallFailed = "Installation failed: ",
            ClosingInstalling = "Closing the app and installing…",
            InstalledStarting = "Installed. Starting…",
            StillRunning = "The app is still running. Close it manually and try again.",
            MissingExe = "snowfield.exe was not found.",
            MissingPackage = "Downloaded update package not found:\n{0}",
            ShaFailed = "Update package sha256 mismatch; the file was deleted.",
            InstallFailedKeep = "Installation failed: {0}\n\nThe package was kept for a retry.",
            UpdateErrorTitle = "Snowfield Update",
        };

        /// <summary>
        /// Static initializers run in textual order, so this must stay below the three tables;
        /// declared above them, Detect would return a still-null table.
        /// </summary>
        public static UiText Current { get; private set; } = Detect();
    }
}
