using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The device stand-in, the environment and the registry are one per process: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the built programs as their users do, under Mono, and reads what they leave.
    /// </summary>
    static class Programs
    {
        public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs the program with workFolder as working directory, its registry and tasks inside it.
        /// </summary>
        public static void Run(string program, string workFolder)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, program) + "\"") { WorkingDirectory = workFolder, UseShellExecute = false };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(workFolder, "registry");
            start.EnvironmentVariables["TASKSCHEDULER_TASKS"] = Path.Combine(workFolder, "tasks");
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
            }
        }

        /// <summary>
        /// The file's text once it holds text, waiting for a program started without waiting.
        /// </summary>
        public static string WaitForText(string file, string text)
        {
            for (int i = 0; i < 50 && !(File.Exists(file) && File.ReadAllText(file).Contains(text)); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>
        /// A value and its kind from the registry in workFolder, or null where the key is missing.
        /// Mono keeps the registry's folder for the life of an AppDomain, so each read has its own.
        /// </summary>
        public static Tuple<object, RegistryValueKind> ReadRegistry(string workFolder, RegistryHive hive, string keyName, string valueName)
        {
            string previous = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(workFolder, "registry"));
            AppDomain domain = AppDomain.CreateDomain("registry", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var reader = (RegistryReader)domain.CreateInstanceAndUnwrap(typeof(RegistryReader).Assembly.FullName, typeof(RegistryReader).FullName);
                return reader.Read(hive, keyName, valueName);
            }
            finally
            {
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", previous);
            }
        }
    }

    public class RegistryReader : MarshalByRefObject
    {
        public Tuple<object, RegistryValueKind> Read(RegistryHive hive, string keyName, string valueName)
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(hive, RegistryView.Default).OpenSubKey(keyName))
            {
                if (key == null || key.GetValue(valueName) == null)
                {
                    return null;
                }
                return Tuple.Create(key.GetValue(valueName), key.GetValueKind(valueName));
            }
        }
    }
}
