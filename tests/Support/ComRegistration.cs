using System;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace Tests.Support
{
    /// <summary>
    /// An add-in's COM registration and unregistration (Mono's LocalMachine registry): registration
    /// writes the component key with its title, unregistration removes it. A failure shows a message
    /// box that waits for a click, so each call gets 10 s. The keys the test leaves empty are removed.
    /// </summary>
    public static class ComRegistration
    {
        public static void RoundTrip(Action register, Action unregister, string key, string title)
        {
            try
            {
                Assert.True(Task.Run(register).Wait(10000));
                using (RegistryKey written = Registry.LocalMachine.OpenSubKey(key))
                    Assert.Equal(title, written.GetValue("Title"));
                Assert.True(Task.Run(unregister).Wait(10000));
                using (RegistryKey removed = Registry.LocalMachine.OpenSubKey(key))
                    Assert.Null(removed);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
                for (string parent = key.Substring(0, key.LastIndexOf('\\')); parent.Length > 0;
                     parent = parent.Contains("\\") ? parent.Substring(0, parent.LastIndexOf('\\')) : "")
                    using (RegistryKey emptied = Registry.LocalMachine.OpenSubKey(parent))
                        if (emptied != null && emptied.SubKeyCount + emptied.ValueCount == 0)
                            Registry.LocalMachine.DeleteSubKey(parent);
            }
        }
    }
}
