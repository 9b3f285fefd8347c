/*
 * Starts the built program as a separate mono process, with HOME and XDG_CONFIG_HOME pointed at a
 * fresh folder that holds a User.settings file which is not XML. It waits for Debug.txt to appear
 * beside that file, then checks the log for a dashed separator line and the text MainForm. The
 * folder path is built from the assembly's company, product and informational version, so it must
 * match the path the program derives for its own settings.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace SingaporeUploader.Tests
{
    public class CrashLogTests
    {
        [Fact]
        public void AnUnreadableSettingsFileIsLoggedToDebugTxt()
        {
            string home = TestUtil.NewFolder();
            Assembly program = typeof(MainForm).Assembly;
            string data = Path.Combine(home, ".config",
                program.GetCustomAttribute<AssemblyCompanyAttribute>().Company,
                program.GetCustomAttribute<AssemblyProductAttribute>().Product,
                program.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion);
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "User.settings"), "not xml");
            string debug = Path.Combine(data, "Debug.txt");

            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "SingaporeUploader.exe") + "\"");
            start.UseShellExecute = false;
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            using (Process process = Process.Start(start))
            {
                Stopwatch watch = Stopwatch.StartNew();
                // Polls every 100 ms for at most 60 seconds; if the log never appears, the read
                // below throws and the test fails.
                while (!File.Exists(debug) && watch.ElapsedMilliseconds < 60000)
                    Thread.Sleep(100);
                // The half-second pause lets the process finish writing after the file first
                // exists and before it is killed.
                Thread.Sleep(500);
                // The error box that follows is modal.
                process.Kill();
            }

            Assert.Contains("-------------------------------------------", File.ReadAllText(debug));
            Assert.Contains("MainForm", File.ReadAllText(debug));
        }
    }
}
