// Stand-in for the Snowfield desktop client, which can't be had here:
// a plain window titled "Snowfield" and its file version. stubs/release.sh builds it.
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

internal static class Snowfield
{
    static void Main()
    {
        string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        Application.Run(new Form { Text = "Snowfield " + version });
    }
}
