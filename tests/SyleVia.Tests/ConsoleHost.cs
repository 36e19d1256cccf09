using System;
using System.Diagnostics;
using System.IO;

namespace SyleVia.Tests
{
    /// <summary>
    /// Runs the console host on a drawing with a script, in a folder of its own whose config folder
    /// stands for %APPDATA%.
    /// </summary>
    public class ConsoleHost
    {
        static readonly DirectoryInfo Bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')).Parent;
        static readonly string Root = Bin.Parent.Parent.Parent.Parent.FullName;

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "sr_" + Path.GetRandomFileName());
        public string AppData => Path.Combine(Folder, "appdata");

        /// <summary>The plug-in the script NETLOADs.</summary>
        public string Plugin = Output("002_FenteRix", "FenteRix.dll");

        /// <summary>The usage stand-in's address for the client, when a test runs one.</summary>
        public string UsageUrl;

        public ConsoleHost() { Directory.CreateDirectory(AppData); }

        /// <summary>Writes a file under %APPDATA%\SolidRevive (settings, unit key, time key).</summary>
        public void AppFile(string relativePath, string text)
        {
            string path = Path.Combine(AppData, "SolidRevive", relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public static string Output(string part, string file) => Path.Combine(Root, part, "bin", Bin.Name, "net48", file);

        public string Drawing(string name, string json)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, json);
            return path;
        }

        /// <summary>NETLOADs the plug-in, then runs the script lines; gives the command line.</summary>
        public string Run(string drawing, params string[] lines)
        {
            string script = Path.Combine(Folder, "run.scr");
            File.WriteAllLines(script, new[] { "NETLOAD \"" + Plugin + "\"" });
            File.AppendAllLines(script, lines);
            var start = new ProcessStartInfo("mono", $"\"{Output("stubs/accoreconsole", "accoreconsole.exe")}\" /i \"{drawing}\" /s \"{script}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = AppData;
            start.EnvironmentVariables["HOME"] = Folder;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (UsageUrl != null)
                start.EnvironmentVariables["SR_USAGE_URL"] = UsageUrl;
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
