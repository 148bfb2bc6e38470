// Stand-in for a CyneBex update pack (the installer that the updater downloads and starts).
// Like an installer it records the version that it installs, taken from its own file name
// (CyneBex-Update-<version>.exe), as DisplayVersion under the uninstall key that the updater
// reads. Runs point Mono's registry at a folder of their own with MONO_REGISTRY_PATH.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

class UpdatePack
{
    static int Main()
    {
        string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
        string version = name.Substring(name.LastIndexOf('-') + 1);
        RegistryKey key = Registry.LocalMachine.CreateSubKey(
            @"Software\Microsoft\Windows\CurrentVersion\Uninstall\CyneBex");
        key.SetValue("DisplayVersion", version);
        key.Close();
        Console.WriteLine("CyneBex " + version + " installed.");
        return 0;
    }
}
