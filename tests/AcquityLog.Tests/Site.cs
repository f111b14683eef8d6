using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Xunit;

// The passes share the process's working folder, registry and named mutexes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AcquityLog.Tests
{
    /// <summary>
    /// Lays out one machine for a collection pass: a fresh working folder (the program's C:\ paths
    /// are relative names there), the HTML folder of unit snapshots, the alarm file, and the
    /// registry keys under MONO_REGISTRY_PATH that point at them.
    /// </summary>
    public sealed class Site : IDisposable
    {
        public const string InstrumentKey = @"Software\Waters\Instruments";
        public const string ConfigurationKey = @"Software\Waters\ConnectionsInsight\Configuration";
        public const string MassLynxKey = @"Software\Waters\ConnectionsInsight\MassLynx";
        public const string SitemapFile = @"C:\Program Files\ConnectionsInsight\qsa\etc\sitemap.xml";
        public readonly string Root, Html, AlarmFile, GenericLog, LegacyLog, TopologyFile;
        private readonly string previousDirectory = Environment.CurrentDirectory;

        public Site(bool configurationKey = true)
        {
            Root = Path.Combine(Path.GetTempPath(), "acquitylog-" + Guid.NewGuid().ToString("N"));
            Html = Path.Combine(Root, "html");
            AlarmFile = Path.Combine(Root, "alarm.txt");
            GenericLog = Path.Combine(Root, "AcquityLog2.xml");
            LegacyLog = Path.Combine(Root, "AcquityLog.xml");
            TopologyFile = Path.Combine(Root, "SystemTopology.xml");
            Directory.CreateDirectory(Html);
            Environment.CurrentDirectory = Root;

            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Waters", false);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstrumentKey))
            {
                key.SetValue("HTMLDirectory", Html);
                key.SetValue("AlarmLogFile", AlarmFile);
            }
            if (configurationKey)
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ConfigurationKey))
                {
                    key.SetValue("CI Log File", LegacyLog);
                    key.SetValue("CI Log File Generic", GenericLog);
                    key.SetValue("System Topology File", TopologyFile);
                }
            }
        }

        /// <summary>
        /// Writes a new-style config and status snapshot pair of one module into a unit folder.
        /// </summary>
        public void Unit(string folder, string type, string system, string serial)
        {
            Write(folder, type + "-Config-" + system + "-" + serial + ".xml",
                "<Config><SerialNumber>" + serial + "</SerialNumber></Config>");
            Write(folder, type + "-StatusDetail-" + system + "-" + serial + ".xml",
                "<StatusDetail><LampHours>12.5</LampHours></StatusDetail>");
        }

        public string Write(string folder, string name, string text)
        {
            string path = Path.Combine(Html, folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Alarms(params string[] lines)
        {
            File.WriteAllLines(AlarmFile, lines);
        }

        /// <summary>
        /// Starts the program as a user does and returns what it printed.
        /// </summary>
        public string Run()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Program.Main();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        public static XmlDocument Load(string path)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(File.ReadAllText(path));
            return document;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Takes the named mutexes on another thread, as another program would, and keeps them until
    /// it is disposed.
    /// </summary>
    public sealed class MutexHolder : IDisposable
    {
        private readonly ManualResetEvent held = new ManualResetEvent(false);
        private readonly ManualResetEvent release = new ManualResetEvent(false);
        private readonly Thread thread;

        public MutexHolder(params string[] names)
        {
            thread = new Thread(() =>
            {
                Mutex[] mutexes = names.Select(name => new Mutex(false, name)).ToArray();
                foreach (Mutex mutex in mutexes)
                {
                    mutex.WaitOne();
                }
                held.Set();
                release.WaitOne();
                foreach (Mutex mutex in mutexes)
                {
                    mutex.ReleaseMutex();
                    mutex.Close();
                }
            });
            thread.Start();
            held.WaitOne();
        }

        public void Dispose()
        {
            release.Set();
            thread.Join();
            held.Close();
            release.Close();
        }
    }
}
