/*
 * Registers RibbonTestforOffice.dll, found beside this executable, for COM with the 32-bit and
 * 64-bit .NET 4 RegAsm tools. It then adds an add-in entry under every current-user Office
 * application key that has an Addins subkey. Main runs these steps in order: RegAsm first, then a
 * scan of the Office subkeys into Components, then the values written into each add-in key. The
 * static fields hold the registry keys open during that work. Any exception stops the run and its
 * message is shown in a message box.
 */
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace requireAdministrator
{
    internal static class Module1
    {

        static List<string> Components;
        static RegistryKey Office;
        static RegistryKey Addins;
        static RegistryKey Connect;

        [STAThread]
        public static void Main()
        {
            try
            {
                Console.WriteLine("RegAsm注册中...");
                // Each RegAsm runs only if it exists. /codebase records the DLL's path, and the
                // final true makes Shell wait until RegAsm exits before the next step.
                if (File.Exists(@"C:\Windows\Microsoft.NET\Framework\v4.0.30319\RegAsm.exe"))
                    Interaction.Shell(@"C:\Windows\Microsoft.NET\Framework\v4.0.30319\RegAsm.exe /codebase """ + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RibbonTestforOffice.dll") + "\"", AppWinStyle.NormalFocus, true);
                if (File.Exists(@"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\RegAsm.exe"))
                    Interaction.Shell(@"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\RegAsm.exe /codebase """ + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RibbonTestforOffice.dll") + "\"", AppWinStyle.NormalFocus, true);
                Console.WriteLine("创建COMAddin中...");
                Components = new List<string>();
                Office = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\");
                // Names are collected while the key is open read-only; each Addins key is reopened
                // writable in the next loop.
                foreach (string Component in Office.GetSubKeyNames())
                {
                    using (RegistryKey Application = Office.OpenSubKey(Component))
                        if (Application.GetSubKeyNames().Contains("Addins", StringComparer.OrdinalIgnoreCase))
                            Components.Add(Component);
                }
                foreach (string Component in Components)
                {
                    Addins = Office.OpenSubKey(Component + @"\Addins\", true);
                    Connect = Addins.CreateSubKey("RibbonTestforOffice.Connect");
                    Connect.SetValue("FriendlyName", "RibbonTestforOffice", RegistryValueKind.String);
                    Connect.SetValue("Description", "RibbonTestforOffice", RegistryValueKind.String);
                    // A LoadBehavior of 3 asks Office to load the add-in at startup.
                    Connect.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                    Connect.Close();
                    Addins.Close();
                }
                Office.Close();
                Console.WriteLine("配置完成，3s后自动退出。");
                Thread.Sleep(3000);


            }
            catch (Exception e)
            {
                // If Office has no key, OpenSubKey returns null and the next call throws, ending
                // up here; registry writes already made are kept.
                Interaction.MsgBox(e.Message, MsgBoxStyle.Information);
            }

        }
    }
}
