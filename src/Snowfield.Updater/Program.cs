/*
 * Entry point: any "--install-local" argument, in any case, hands every argument to
 * LocalInstaller.Run; without it, the updater window opens.
 */
using System;
using System.Windows.Forms;

namespace Snowfield.Updater
{
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (Array.Exists(args, a => string.Equals(a, "--install-local", StringComparison.OrdinalIgnoreCase)))
            {
                LocalInstaller.Run(args);
                return;
            }
            Application.Run(new UpdaterForm());
        }
    }
}
