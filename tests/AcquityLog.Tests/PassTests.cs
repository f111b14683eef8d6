/*
 * Runs whole collection passes through Site.Run and checks what each pass leaves behind: registry
 * values, the rebuilt temp folder of snapshots, the generic, legacy and topology XML files, the
 * alarm file and the console report. Each test builds a fresh Site in a using block, fills unit
 * folders and the alarm file, and calls Run once. It then loads the written XML with Site.Load and
 * queries it by XPath through Texts and Instrument. The tests share the working folder, registry
 * and named mutexes, so they rely on the assembly-wide setting in Site.cs that turns off parallel
 * runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace AcquityLog.Tests
{
    /// <summary>
    /// One collection pass a job, started through Program.Main over a tree laid out by Site.
    /// </summary>
    public class PassTests
    {
        /// <summary>
        /// Sorts the inner texts so that assertions do not depend on document order; an XPath that
        /// matches nothing gives an empty array, which Assert.Empty or an expected empty array can
        /// check.
        /// </summary>
        private static string[] Texts(XmlDocument document, string xpath)
        {
            return document.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.InnerText).OrderBy(t => t).ToArray();
        }

        /// <summary>
        /// The names are pasted between single quotes, so Instrument("LAB1", "SM") selects each
        /// GenericInstrument whose Common/SystemName is LAB1 and whose Common/ModuleName is SM.
        /// </summary>
        private static string Instrument(string system, string module)
        {
            return "/Log/GenericInstrument[Common/SystemName='" + system + "' and Common/ModuleName='" + module + "']";
        }

        /// <summary>
        /// With no configuration key, the pass is expected to create the key with default values
        /// and then write to those defaults.
        /// </summary>
        [Fact]
        public void J1_MissingConfigurationKeyIsCreatedAndItsDefaultPathsAreWritten()
        {
            using (Site site = new Site(configurationKey: false))
            {
                site.Unit("LAB1-SM", "SM", "LAB1", "S1");
                site.Run();

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Site.ConfigurationKey))
                {
                    Assert.Equal(@"C:\ConnectionsInsight\logs_generic\AcquityLog2.xml", key.GetValue("CI Log File Generic"));
                    // The period is compared with a boxed int, so it must be stored as an integer
                    // value and not as text.
                    Assert.Equal(720, key.GetValue("Log Sending Period Mins"));
                    // The alarm path in the new key is expected to be copied from the instrument
                    // key that Site filled.
                    Assert.Equal(site.AlarmFile, key.GetValue("AlarmTxtFile"));
                }
                XmlDocument generic = Site.Load(Path.Combine(site.Root, @"C:\ConnectionsInsight\logs_generic\AcquityLog2.xml"));
                Assert.Equal(new[] { "S1" }, Texts(generic, Instrument("LAB1", "SM") + "/Common/SerialNumber"));
                Assert.True(File.Exists(Path.Combine(site.Root, @"C:\ConnectionsInsight\logs\ACQuityLog.xml")));
            }
        }

        [Fact]
        public void J2_SnapshotsAreCopiedIntoTheRebuiltTempFolderAndGroupedByModule()
        {
            using (Site site = new Site())
            {
                site.Unit("LAB1-SM", "SM", "LAB1", "S1");
                site.Unit("LAB1-BSM", "BSM", "LAB1", "B2");
                // notes.txt does not follow the snapshot naming rule, so the copy is expected to
                // leave it where it is.
                string notes = site.Write("LAB1-SM", "notes.txt", "not a snapshot");
                // A file already in the temp folder before the pass is expected to be gone
                // afterwards, because the folder is rebuilt on each pass.
                string stale = site.Write("ConnectionsInsightTempDir", "SM-Config-OLD-S9.xml", "<Config/>");

                site.Run();

                string[] copies = Directory.GetFiles(Path.Combine(site.Html, "ConnectionsInsightTempDir"))
                    .Select(Path.GetFileName).OrderBy(n => n).ToArray();
                Assert.Equal(new[] { "BSM-Config-LAB1-B2.xml", "BSM-StatusDetail-LAB1-B2.xml",
                    "SM-Config-LAB1-S1.xml", "SM-StatusDetail-LAB1-S1.xml" }, copies);
                // No XML remains in the source folder, so the snapshots are expected to be moved
                // out and not only copied.
                Assert.Empty(Directory.GetFiles(Path.Combine(site.Html, "LAB1-SM"), "*.xml"));
                Assert.True(File.Exists(notes));
                Assert.False(File.Exists(stale));
                // One GenericInstrument per module: the two units give exactly the names BSM and
                // SM.
                Assert.Equal(new[] { "BSM", "SM" }, Texts(Site.Load(site.GenericLog), "/Log/GenericInstrument/Common/ModuleName"));
            }
        }

        [Fact]
        public void J3_DuplicateInstrumentKeepsOnlyTheCopyWithTheNewestStatusFile()
        {
            // One instrument under three system names; ages[i] is the age in hours of LAB(i+1)'s status file.
            foreach (int[] ages in new[] { new[] { 0, 1, 2 }, new[] { 0, 2, 1 }, new[] { 1, 0, 2 }, new[] { 1, 2, 0 }, new[] { 2, 0, 1 }, new[] { 2, 1, 0 } })
            {
                using (Site site = new Site())
                {
                    for (int i = 0; i < ages.Length; i++)
                    {
                        string system = "LAB" + (i + 1);
                        site.Unit(system + "-SM", "SM", system, "S1");
                        File.SetLastWriteTime(Path.Combine(site.Html, system + "-SM", "SM-StatusDetail-" + system + "-S1.xml"), DateTime.Now.AddHours(-ages[i]));
                    }

                    site.Run();

                    // The survivor is the system whose status file has age 0; for ages {1, 0, 2},
                    // IndexOf gives 1, so "LAB2" is expected in both files.
                    string[] newest = { "LAB" + (Array.IndexOf(ages, 0) + 1) };
                    Assert.Equal(newest, Texts(Site.Load(site.GenericLog), "/Log/GenericInstrument/Common/SystemName"));
                    Assert.Equal(newest, Texts(Site.Load(site.TopologyFile), "/Systems/System/SystemName"));
                }
            }
        }

        [Fact]
        public void J4_EachAlarmLineLandsAtItsUnitOrAmongTheUnknown()
        {
            using (Site site = new Site())
            {
                site.Unit("LAB1-SM", "SM", "LAB1", "S1");
                site.Unit("LAB2-BSM", "BSM", "LAB2", "B2");
                site.Write("ACQ-TUV", "TUV_0001-Config-Snapshot.xml", "<Config><SerialNumber>T7</SerialNumber></Config>");
                site.Write("ACQ-TUV", "TUV_0001-StatusDetail-Snapshot.xml", "<StatusDetail><LampHours>3</LampHours></StatusDetail>");
                // The two bracketed lines carry a module#serial tag. The "Other Lab" line still
                // lands at the LAB2 BSM unit, so a line is matched to its unit by module and
                // serial and not by system name. The empty line is expected to add nothing. The
                // last line has parentheses but no # tag.
                site.Alarms("E100 (LAB1) (SM#S1) Door open",
                    "E200 (Other Lab) (BSM#B2) Pressure high",
                    "",
                    "W300 ACQ-TUV Lamp weak",
                    "Disk space is low now",
                    "Backup  failed on drive D",
                    "Pressure high (channel A) 3");

                site.Run();

                XmlDocument generic = Site.Load(site.GenericLog);
                Assert.Equal(new[] { "E100 Door [Service] open" }, Texts(generic, Instrument("LAB1", "SM") + "/MessageStrings/Message"));
                Assert.Equal(new[] { "E200 Pressure [Service] high" }, Texts(generic, Instrument("LAB2", "BSM") + "/MessageStrings/Message"));
                Assert.Equal(new[] { "Backup  failed on drive D [Service]", "Disk space is low now [Service]", "Pressure high (channel A) 3 [Service]" },
                    Texts(generic, Instrument("CDS", "CDSMessages") + "/MessageStrings/Message"));
                // With no sitemap file written, the catch-all CDS entry gets the serial "Unknown";
                // J7 shows the other case.
                Assert.Equal(new[] { "Unknown" }, Texts(generic, Instrument("CDS", "CDSMessages") + "/Common/SerialNumber"));
                XmlDocument legacy = Site.Load(site.LegacyLog);
                // The line naming the ACQ-TUV folder is expected only in the legacy TUV error log
                // and not among the CDS messages.
                Assert.Equal(new[] { "W300 ACQ-TUV Lamp weak [Service]" }, Texts(legacy, "/Log/AcquityTUV/ErrorLog/ErrorLogStrings/string"));
                // A pass that reads the alarm file is expected to delete it.
                Assert.False(File.Exists(site.AlarmFile));
            }
        }

        [Fact]
        public void J5_GenericLogHoldsCommonConfigAndStatusOfEachNewUnit()
        {
            using (Site site = new Site())
            {
                // Files are written directly here, so the serial in the config, CFG-9, differs
                // from any value Unit would write.
                site.Write("LAB1-SM", "SM-Config-LAB1-S1.xml", "<Config><SerialNumber>CFG-9</SerialNumber><FirmwareVersion>1.2</FirmwareVersion></Config>");
                site.Write("LAB1-SM", "SM-StatusDetail-LAB1-S1.xml", "<StatusDetail><RunCounter>42</RunCounter></StatusDetail>");
                site.Write("ACQ-TUV", "TUV_0001-Config-Snapshot.xml", "<Config/>");
                site.Write("ACQ-TUV", "TUV_0001-StatusDetail-Snapshot.xml", "<StatusDetail/>");

                site.Run();

                XmlDocument generic = Site.Load(site.GenericLog);
                XmlNode unit = generic.SelectSingleNode(Instrument("LAB1", "SM"));
                Assert.Equal("CFG-9", unit["Common"]["SerialNumber"].InnerText);
                // The Config and StatusDetail elements receive the children of the snapshot root
                // elements, and the root element itself is dropped.
                Assert.Equal("<SerialNumber>CFG-9</SerialNumber><FirmwareVersion>1.2</FirmwareVersion>", unit["Config"].InnerXml);
                Assert.Equal("<RunCounter>42</RunCounter>", unit["StatusDetail"].InnerXml);
                Assert.NotNull(unit["MessageStrings"]);
                // The old-style TUV_0001 pair adds no generic entry. No alarm file exists, so no
                // CDS entry is added either, which leaves exactly one.
                Assert.Equal(1, generic.SelectNodes("/Log/GenericInstrument").Count);
            }
        }

        [Fact]
        public void J6_RunningInletKernelAddsTheMassLynxEntry()
        {
            using (Site site = new Site())
            {
                string host = Path.Combine(site.Root, "InletKernel.exe");
                // A copy of the sleep tool named InletKernel.exe gives a running process under
                // that name; the argument 60 keeps it alive for the length of the pass.
                File.Copy("/bin/sleep", host);
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Site.MassLynxKey))
                {
                    // The count is stored as a string; InjectionCountIsReadOnlyFromAStringValue
                    // shows that an integer value is not read.
                    key.SetValue("InjectionCount", "17");
                }
                using (Process massLynx = Process.Start(new ProcessStartInfo(host, "60") { UseShellExecute = false }))
                {
                    try
                    {
                        site.Run();
                    }
                    finally
                    {
                        // The process is killed in finally, so a pass that throws does not leave
                        // it running into later tests.
                        massLynx.Kill();
                        massLynx.WaitForExit();
                    }
                }

                Assert.Equal(new[] { "17" }, Texts(Site.Load(site.GenericLog), Instrument("MassLynx", "MassLynx") + "/StatusDetail/InjectionCount"));
            }
        }

        [Fact]
        public void J7_OrphanMessagesCarryTheSitemapSerialNumber()
        {
            using (Site site = new Site())
            {
                // The sitemap's C:\ path is written under Root, where the pass reads it as a
                // relative name.
                File.WriteAllText(Path.Combine(site.Root, Site.SitemapFile),
                    "<ModificationMap><replace><text symbol='__SA_ASSET_NAME__'>CI-4711</text></replace></ModificationMap>");
                site.Alarms("Disk space is low now");

                site.Run();

                XmlDocument generic = Site.Load(site.GenericLog);
                // The catch-all entry takes its serial from the text of the __SA_ASSET_NAME__
                // symbol instead of "Unknown".
                Assert.Equal(new[] { "CI-4711" }, Texts(generic, Instrument("CDS", "CDSMessages") + "/Common/SerialNumber"));
                Assert.Equal(new[] { "Disk space is low now [Service]" }, Texts(generic, Instrument("CDS", "CDSMessages") + "/MessageStrings/Message"));
            }
        }

        [Fact]
        public void J8_LegacyLogFillsSlotsFromShortNameFoldersOldSystemsFirst()
        {
            using (Site site = new Site())
            {
                // ACQ-SM holds a new-style pair for LAB1 and an old-style SM_0001 pair whose
                // config is empty. The expected serial "Unknown" and run counter 42 come from the
                // old-style pair, so it fills the legacy slot first.
                site.Unit("ACQ-SM", "SM", "LAB1", "S1");
                site.Write("ACQ-SM", "SM_0001-Config-Snapshot.xml", "");
                site.Write("ACQ-SM", "SM_0001-StatusDetail-Snapshot.xml", "<StatusDetail><RunCounter>42</RunCounter></StatusDetail>");
                site.Write("ACQ-BSM", "BSM-Config-LAB1-B2.xml", "<Config><SerialNumber>B2</SerialNumber></Config>");
                site.Write("ACQ-BSM", "BSM-StatusDetail-LAB1-B2.xml", "<StatusDetail><LitersPumped>1.5</LitersPumped><LitersPumpedThreshold>9</LitersPumpedThreshold></StatusDetail>");
                site.Alarms("Disk space is low now");

                site.Run();

                XmlDocument legacy = Site.Load(site.LegacyLog);
                Assert.Equal("Unknown", legacy.SelectSingleNode("/Log/AcquitySampleManager/Common/SerialNumber").InnerText);
                Assert.Equal("42", legacy.SelectSingleNode("/Log/AcquitySampleManager/Properties/InjectionCount").InnerText);
                // In the legacy log, an unparsed alarm line gets " [OtherComponent]" after
                // "[Service]".
                Assert.Equal(new[] { "Disk space is low now [Service] [OtherComponent]" },
                    Texts(legacy, "/Log/AcquitySampleManager/ErrorLog/ErrorLogStrings/string"));
                Assert.Equal("B2", legacy.SelectSingleNode("/Log/AcquityPump/Common/SerialNumber").InnerText);
                // The pump's VolumeDelivered is expected to come from LitersPumped in its status
                // file (1.5), not from the threshold (9).
                Assert.Equal("1.5", legacy.SelectSingleNode("/Log/AcquityPump/Properties/VolumeDelivered").InnerText);
            }
        }

        [Fact]
        public void J9_TopologyGroupsModulesBySystem()
        {
            using (Site site = new Site())
            {
                site.Unit("LAB1-SM", "SM", "LAB1", "S1");
                site.Unit("LAB1-BSM", "BSM", "LAB1", "B2");
                site.Unit("LAB2-TUV", "TUV", "LAB2", "T3");

                site.Run();

                // Each system becomes "name:module#serial,…" with modules sorted, and the systems
                // are sorted too, so the order inside the topology file does not matter.
                string[] systems = Site.Load(site.TopologyFile).SelectNodes("/Systems/System").Cast<XmlNode>()
                    .Select(s => s["SystemName"].InnerText + ":" + string.Join(",", s.SelectNodes("Module").Cast<XmlNode>()
                        .Select(m => m["ModuleName"].InnerText + "#" + m["SerialNumber"].InnerText).OrderBy(m => m)))
                    .OrderBy(s => s).ToArray();
                Assert.Equal(new[] { "LAB1:BSM#B2,SM#S1", "LAB2:TUV#T3" }, systems);
            }
        }

        [Fact]
        public void J10_AlarmReadWaitsForTheSharedAlarmMutex()
        {
            using (Site site = new Site())
            using (ManualResetEvent held = new ManualResetEvent(false))
            {
                site.Alarms("Disk space is low now");
                // The thread holds the alarm mutex for 1.5 s; "held" makes sure the pass starts
                // only after the mutex is taken.
                Thread holder = new Thread(() =>
                {
                    using (Mutex other = new Mutex(false, GenericLogFile.ALARMFILEMUTEXNAME))
                    {
                        other.WaitOne();
                        held.Set();
                        Thread.Sleep(1500);
                        other.ReleaseMutex();
                    }
                });
                holder.Start();
                held.WaitOne();

                string output = site.Run();
                holder.Join();

                string line = output.Split('\n').Single(l => l.StartsWith("Time to read alarms: "));
                // A printed read time of at least one second shows that the pass waited for the
                // mutex instead of skipping the alarm file.
                Assert.True(double.Parse(line.Substring("Time to read alarms: ".Length)) >= 1.0, line);
                // Once the mutex is free again, the file is read and deleted as usual.
                Assert.False(File.Exists(site.AlarmFile));
            }
        }

        [Fact]
        public void J10_WhileAnotherProgramKeepsBothMutexesThePassSkipsTheCopyAndTheAlarmRead()
        {
            using (Site site = new Site())
            {
                site.Unit("LAB1-SM", "SM", "LAB1", "S1");
                site.Alarms("Disk space is low now");

                // Both mutexes stay held for the whole pass and are released only when the using
                // block ends.
                using (new MutexHolder(GenericLogFile.ALARMFILEMUTEXNAME, GenericLogFile.CONFIGSTATUSMUTEXNAME))
                {
                    site.Run();
                }

                // Both snapshots are still in the source folder, the alarm file still exists and
                // the log has no instrument: the pass skipped the copy and the alarm read instead
                // of waiting.
                Assert.Equal(2, Directory.GetFiles(Path.Combine(site.Html, "LAB1-SM")).Length);
                Assert.True(File.Exists(site.AlarmFile));
                Assert.Equal(0, Site.Load(site.GenericLog).SelectNodes("/Log/GenericInstrument").Count);
            }
        }

        [Fact]
        public void J11_ConsoleReportListsFolderTimesAndCompleteUnits()
        {
            using (Site site = new Site())
            {
                site.Unit("LAB1-SM", "SM", "LAB1", "S1");
                site.Write("LAB1-BSM", "BSM-Config-LAB1-B2.xml", "<Config/>");

                // The report is split on '\n'; the line order checked below is fixed by the pass.
                string[] lines = site.Run().Split('\n');

                Assert.Equal(site.Html, lines[0]);
                Assert.StartsWith("Seconds to copy files: ", lines[1]);
                Assert.StartsWith("Time to read alarms: ", lines[2]);
                Assert.StartsWith("Total time for Processing: ", lines[3]);
                // LAB1-BSM has only a config file, so it is incomplete and the count of complete
                // units is 1.
                Assert.Equal("SystemUnitCollection: Total Complete Units:\t1", lines[4]);
                Assert.Equal("System Name: LAB1\tInstrument Type:SM\tSerialNum: S1\tComplete:True", lines[5]);
            }
        }
    }
}
