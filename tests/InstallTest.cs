/*
 * Checks that running the requireAdministrator entry point registers RibbonTestforOffice.dll
 * through RegAsm once, and adds its Connect key only under Office apps that already have an Addins
 * key. It puts a stub RegAsm in a temporary working directory, seeds three apps under
 * HKEY_CURRENT_USER, runs the entry point there, then checks the stub's log and the registry
 * before undoing everything.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace requireAdministrator.Tests
{
    public class InstallTest
    {
        const string Office = @"Software\Microsoft\Office\";
        static readonly string[] Apps = { "TestAppWithAddinsA", "TestAppWithAddinsB", "TestAppWithoutAddins" };

        [Fact]
        public void RunsRegAsmOnceAndWritesConnectUnderEveryAppWithAddins()
        {
            string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(work);
            // Under Mono the 32-bit RegAsm is looked up under its literal Windows name and run with '/' in its path.
            string stub = Path.Combine(Path.GetDirectoryName(ThisFile()), "..", "stubs", "RegAsm");
            // On Unix backslashes are not path separators, so this makes one file in work whose
            // name is the whole Windows path.
            File.Copy(stub, Path.Combine(work, @"C:\Windows\Microsoft.NET\Framework\v4.0.30319\RegAsm.exe"));
            string shelled = Path.Combine(work, "C:/Windows/Microsoft.NET/Framework/v4.0.30319/RegAsm.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(shelled));
            File.Copy(stub, shelled);
            // Only the first two apps get an Addins key; the third checks that apps without one
            // are left alone.
            Registry.CurrentUser.CreateSubKey(Office + Apps[0] + @"\Addins").Close();
            Registry.CurrentUser.CreateSubKey(Office + Apps[1] + @"\Addins").Close();
            Registry.CurrentUser.CreateSubKey(Office + Apps[2]).Close();
            string before = Environment.CurrentDirectory;
            try
            {
                // The current directory is shared by the whole process, so the finally block puts
                // it back.
                Environment.CurrentDirectory = work;
                // Passing null arguments only works if the entry point takes no parameters.
                Assembly.Load("requireAdministrator").EntryPoint.Invoke(null, null);
                // A single log line shows RegAsm ran exactly once, with /codebase and the DLL next
                // to the test binaries.
                Assert.Equal(new[] { "/codebase " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RibbonTestforOffice.dll") },
                    File.ReadAllLines(Path.Combine(work, "RegAsm.log")));
                for (int i = 0; i < 2; i++)
                {
                    using (RegistryKey connect = Registry.CurrentUser.OpenSubKey(Office + Apps[i] + @"\Addins\RibbonTestforOffice.Connect"))
                    {
                        Assert.Equal("RibbonTestforOffice", connect.GetValue("FriendlyName"));
                        Assert.Equal("RibbonTestforOffice", connect.GetValue("Description"));
                        Assert.Equal(3, connect.GetValue("LoadBehavior"));
                    }
                }
                Assert.Null(Registry.CurrentUser.OpenSubKey(Office + Apps[2] + @"\Addins"));
            }
            finally
            {
                Environment.CurrentDirectory = before;
                Directory.Delete(work, true);
                foreach (string app in Apps)
                    Registry.CurrentUser.DeleteSubKeyTree(Office + app, false);
            }
        }

        /// <summary>
        /// CallerFilePath supplies this source file's compile-time path, so the stub is found next
        /// to the sources rather than the build output.
        /// </summary>
        static string ThisFile([CallerFilePath] string path = "") => path;
    }
}
