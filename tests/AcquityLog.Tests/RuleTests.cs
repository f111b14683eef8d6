/*
 * Tests single rules by calling the program's classes directly instead of running a whole pass:
 * snapshot name parsing, grouping files into units, the copy under a held mutex, alarm line
 * parsing and the registry settings. Tests that touch files or the registry build a Site for a
 * fresh folder and keys. The parsing and grouping tests need no Site, because they only parse
 * names and strings.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace AcquityLog.Tests
{
    /// <summary>
    /// The rules that the passes rest on: snapshot names, the copy, unit grouping, alarm lines and
    /// settings.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void ParseFileNameReadsNewAndOldNamesAndRejectsOthers()
        {
            string system, type, serial;
            // The serial is the text after the last hyphen, so a system name may contain hyphens
            // ("LAB-2"); the upper-case ".XML" extension is also accepted.
            Assert.True(SystemUnit.ParseFileName("WFC-Config-LAB-2-ABC123.XML", out system, out type, out serial));
            Assert.Equal(new[] { "LAB-2", "WFC", "ABC123" }, new[] { system, type, serial });

            // An old-style "Type-StatusDetail-Snapshot.xml" name sets system and serial to
            // PRE_123_ICS_FLAG and keeps the whole prefix, underscores included, as the type.
            Assert.True(SystemUnit.ParseFileName("UV_BENCH_0001-StatusDetail-Snapshot.xml", out system, out type, out serial));
            Assert.Equal(new[] { SystemUnit.PRE_123_ICS_FLAG, "UV_BENCH_0001", SystemUnit.PRE_123_ICS_FLAG }, new[] { system, type, serial });

            // "snapshot" in lower case is rejected, so that word must match exactly in case.
            Assert.False(SystemUnit.ParseFileName("UV_BENCH_0001-Config-snapshot.xml", out system, out type, out serial));
            // The names below are rejected for a "~" in a name part, a non-XML extension, an empty
            // type and a kind other than Config or StatusDetail.
            Assert.False(SystemUnit.ParseFileName("WFC-Config-LA~B-1.xml", out system, out type, out serial));
            Assert.False(SystemUnit.ParseFileName("WFC-Config-LAB-1.txt", out system, out type, out serial));
            Assert.False(SystemUnit.ParseFileName("-Config-LAB-1.xml", out system, out type, out serial));
            Assert.False(SystemUnit.ParseFileName("WFC-Settings-LAB-1.xml", out system, out type, out serial));
        }

        [Fact]
        public void UnitFilesGroupByTypeSystemAndSerialAndNeedBothFiles()
        {
            SystemUnitCollection collection = new SystemUnitCollection();
            // The units are keyed by type, system and serial, so the LAB2 config forms a separate
            // unit that never gets a status file.
            collection.AddUnitFile(new FileInfo("SM-Config-LAB1-S1.xml"), "LAB1-SM");
            collection.AddUnitFile(new FileInfo("SM-Config-LAB2-S1.xml"), "LAB2-SM");
            collection.AddUnitFile(new FileInfo("SM-StatusDetail-LAB1-S1.xml"), "LAB1-SM");
            collection.AddUnitFile(new FileInfo("SM-Config-LAB1-00000001.xml"), "LAB1-SM");
            collection.AddUnitFile(new FileInfo("SM-StatusDetail-LAB1-00000001.xml"), "LAB1-SM");

            // Two units result, in the order they were first added; the 00000001 pair adds no unit
            // of its own.
            SystemUnit[] units = collection.systemUnitArray.Cast<SystemUnit>().ToArray();
            Assert.Equal(2, units.Length);
            Assert.True(units[0].Complete);
            Assert.Equal("SM-StatusDetail-LAB1-S1.xml", units[0].StatusDetailFile.Name);
            Assert.False(units[1].Complete);
            Assert.Equal("LAB2", units[1].SystemName);
        }

        [Fact]
        public void CopyLeavesASnapshotItCannotLockInPlaceAndQueuesNothing()
        {
            using (Site site = new Site())
            {
                string config = site.Write("LAB1-SM", "SM-Config-LAB1-S1.xml", "<Config/>");
                AcquityModuleFiles files = new AcquityModuleFiles(site.Html);

                // The holder takes the mutex on another thread first, so the copy finds it held;
                // the second Mutex opens the same named mutex to pass to the copy.
                using (new MutexHolder(GenericLogFile.CONFIGSTATUSMUTEXNAME))
                using (Mutex configStatus = new Mutex(false, GenericLogFile.CONFIGSTATUSMUTEXNAME))
                {
                    files.CopyStatusDetailAndConfigFilesToTempDir(configStatus, true);
                }
                SystemUnitCollection collection = new SystemUnitCollection();
                files.GetEachConfigAndStatusDetailFromTempLocation(collection);

                // The copy leaves the file in place and queues no unit.
                Assert.True(File.Exists(config));
                Assert.Empty(collection.systemUnitArray);
            }
        }

        [Fact]
        public void ParseMessageStringSplitsBracketedLinesAndRejectsOthers()
        {
            string message, system, shortName, serial;
            // The system name is the text inside the first parentheses, spaces included. The tag
            // is split at "#" into module and serial. "[Service]" goes after the first word of the
            // remaining text: "Door is open" becomes "Door [Service] is open".
            Assert.True(GenericLogFile.ParseMessageString("E1 (Lab A) (SM#123) Door is open", out message, out system, out shortName, out serial));
            Assert.Equal(new[] { "E1 Door [Service] is open", "Lab A", "SM", "123" }, new[] { message, system, shortName, serial });

            // A line that already holds "[Service]" does not get a second one.
            Assert.True(GenericLogFile.ParseMessageString("E1 (Lab) (SM#123) Door [Service] open", out message, out system, out shortName, out serial));
            Assert.Equal("E1 Door [Service] open", message);

            // Lines are rejected for a tag without "#", for having no parentheses, or for having
            // no text after the tag.
            Assert.False(GenericLogFile.ParseMessageString("E1 (Lab) (SM123) Door open", out message, out system, out shortName, out serial));
            Assert.False(GenericLogFile.ParseMessageString("W300 ACQ-TUV Lamp weak", out message, out system, out shortName, out serial));
            Assert.False(GenericLogFile.ParseMessageString("E1 (Lab A) (SM#123)", out message, out system, out shortName, out serial));

            // An empty module tag token, from a double space, is joined like any other token.
            Assert.True(GenericLogFile.ParseMessageString("E1 (Lab)  (SM#123) Door open", out message, out system, out shortName, out serial));
            Assert.Equal(new[] { "E1 Door [Service] open", "Lab", "123" }, new[] { message, system, serial });
        }

        [Fact]
        public void PartlyFilledConfigurationKeyIsCompletedValueByValue()
        {
            using (Site site = new Site(configurationKey: false))
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Site.ConfigurationKey))
                {
                    key.SetValue("CI Log File", site.LegacyLog);
                    key.SetValue("Collect Debug Info", 1);
                    // A non-numeric string is stored where a number is expected.
                    key.SetValue("Checking Period Mins", "five");
                }

                AcquityLogRegistry registry = new AcquityLogRegistry();

                Assert.True(registry.ok);
                Assert.Equal(site.LegacyLog, registry.logFile);
                Assert.True(registry.debugOn);
                Assert.Equal(1, registry.alarmCheckingInterval);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Site.ConfigurationKey))
                {
                    // Values missing from the existing key are filled with their defaults.
                    Assert.Equal(@"C:\ConnectionsInsight\logs_generic\SystemTopology.xml", key.GetValue("System Topology File"));
                    Assert.Equal(720, key.GetValue("Log Sending Period Mins"));
                    Assert.Equal(1, key.GetValue("Checking Period Mins"));
                    // J1 expects the alarm path to be written when the key is created; when the
                    // key already exists it stays absent.
                    Assert.Null(key.GetValue("AlarmTxtFile"));
                }
            }
        }

        [Fact]
        public void AlarmPathFallsBackBesideTheHtmlFolder()
        {
            using (Site site = new Site())
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Site.InstrumentKey))
                {
                    key.SetValue("HTMLDirectory", @"D:\Empower\Instruments\HTML");
                    // Removing AlarmLogFile forces the fallback path.
                    key.DeleteValue("AlarmLogFile");
                }

                AcquityLogRegistry registry = new AcquityLogRegistry();

                Assert.Equal(@"D:\Empower\Instruments\HTML", registry.instrHTMLPath);
                // The fallback is a Log folder beside the HTML folder: D:\Empower\Instruments\HTML
                // gives D:\Empower\Instruments\Log\alarm.txt.
                Assert.Equal(@"D:\Empower\Instruments\Log\alarm.txt", registry.alarmFile);
            }
        }

        [Fact]
        public void InjectionCountIsReadOnlyFromAStringValue()
        {
            using (Site site = new Site())
            {
                AcquityLogRegistry registry = new AcquityLogRegistry();
                // Without the key, the read returns false.
                Assert.False(registry.ReadMassLynxRegistryValues());

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Site.MassLynxKey))
                {
                    key.SetValue("InjectionCount", "17");
                    Assert.True(registry.ReadMassLynxRegistryValues());
                    Assert.Equal(17, registry.massLynxInjectionCount);

                    // An integer value of 18 is not accepted; only the string form parses.
                    key.SetValue("InjectionCount", 18);
                    Assert.False(registry.ReadMassLynxRegistryValues());
                }
            }
        }
    }
}
