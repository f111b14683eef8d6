using System;
using System.IO;
using System.Collections;

namespace AcquityLog
{
    /// <summary>
    /// A module collection of instruments, all with the same SYSTEM_NAME
    /// </summary>
    public class SystemUnit
    {
        /// <summary>
        /// These dash-bounded markers classify a file name. The separator is a single dash, so
        /// dashes inside system names split into extra pieces.
        /// </summary>
        public const string STATUSDETAIL_SUBSTRING = "-StatusDetail-";
        public const string CONFIG_SUBSTRING = "-Config-";
        public const string XML_EXTENSION = ".xml";
        public const string FILE_SEPARATOR = "-";
        public const string PRE_123_ICS_FLAG = "Pre123ICSFlag";

        private string systemName;
        private string instrType; /* Eg: WFC, WCM,WVHP */
        private string instrShortName; /* eg: WCM1, or WFC02 */
        private string serialNumber;
        private ArrayList messageStrings = new ArrayList();

        private FileInfo configFile;
        public FileInfo statusDetailFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemUnit"/> class.
        /// </summary>
        /// <param name="systemName">The system name.</param>
        /// <param name="instrumentType">Type of the instrument.</param>
        /// <param name="instrShortName">Short name of the instr.</param>
        /// <param name="serialNumber">The serial number.</param>
        public SystemUnit(string systemName, string instrumentType,
            string instrShortName, string serialNumber)
        {
            this.systemName = systemName;
            instrType = instrumentType;
            this.instrShortName = instrShortName;
            this.serialNumber = serialNumber;
        }

        /// <summary>
        /// Adds the file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>System.Boolean.</returns>
        public Boolean AddFile(FileInfo file)
        {
            bool added = false;
            string tempSysN, tempInst, tempSer;

            // A unit takes a file only when the parsed system name, instrument type and serial
            // number all equal its own. A later file of the same kind replaces the earlier one.
            if (ParseFileName(file.Name, out tempSysN, out tempInst, out tempSer))
            {
                if ((tempSysN.CompareTo(systemName) == 0)
                    && (tempInst.CompareTo(instrType) == 0)
                    && tempSer.CompareTo(serialNumber) == 0)
                {
                    // A name that contains both markers counts as a status detail file.
                    if (IsStatusDetailFile(file.Name))
                    {
                        added = true;
                        statusDetailFile = file;
                    }
                    else if (IsConfigFile(file.Name))
                    {
                        added = true;
                        configFile = file;
                    }
                    else
                        return false;
                }
            }

            return added;
        }

        /// <summary>
        /// Determines whether the specified system name is system.
        /// </summary>
        /// <param name="systemName">Name of the system.</param>
        /// <returns><c>true</c> if the specified system name is system; otherwise, <c>false</c>.</returns>
        public bool IsSystem(string systemName)
        {
            if (this.systemName.CompareTo(systemName) != 0)
                return false;

            return true;
        }

        /// <summary>
        /// Compares against the corresponding name in the UDCS file to determine.
        /// if this is a match
        /// </summary>
        /// <param name="testName">Name of the test.</param>
        /// <returns><c>true</c> if [is short name] [the specified test name]; otherwise, <c>false</c>.</returns>
        public bool IsShortName(string testName)
        {
            return instrShortName.CompareTo(testName) == 0;
        }

        /// <summary>
        /// Compares method's system name with the specified system name.
        /// </summary>
        /// <param name="systemName">Name of the system.</param>
        /// <returns><c>true</c> if [is system name] [the specified system name]; otherwise, <c>false</c>.</returns>
        public bool SameSystemName(string systemName)
        {
            return this.systemName == systemName;
        }

        /// <summary>
        /// Same the serial number.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <returns><c>true</c> if [is serial number] [the specified serial number]; otherwise, <c>false</c>.</returns>
        public bool SameSerialNumber(string serialNumber)
        {
            return this.serialNumber == serialNumber;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="SystemUnit"/> is complete.
        /// </summary>
        /// <value><c>true</c> if complete; otherwise, <c>false</c>.</value>
        public bool Complete
        {
            get
            {
                // A unit is complete only when it holds both its config file and its status detail
                // file. The constructor accepts a null serial number, which keeps the unit
                // incomplete.
                if ((configFile != null) && (statusDetailFile != null)
                    && (serialNumber != null))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets the name of the system.
        /// </summary>
        /// <value>The name of the system.</value>
        public string SystemName { get{ return systemName; } }

        /// <summary>
        /// Gets the type of the instrument.
        /// </summary>
        /// <value>The type of the instrument.</value>
        public string InstrumentType { get { return instrType; } }

        /// <summary>
        /// Gets the short name of the instr.
        /// </summary>
        /// <value>The short name of the instr.</value>
        public string InstrShortName { get { return instrShortName; } }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber {get { return serialNumber;} }

        /// <summary>
        /// Gets the config file.
        /// </summary>
        /// <value>The config file.</value>
        public FileInfo ConfigFile {get {return configFile; } }

        /// <summary>
        /// Gets the status detail file.
        /// </summary>
        /// <value>The status detail file.</value>
        public FileInfo StatusDetailFile {get { return statusDetailFile;} }

        /// <summary>
        /// Gets the message strings.
        /// </summary>
        /// <value>The message strings.</value>
        public ArrayList MessageStrings{ get { return messageStrings; } }

        /// <summary>
        /// Adds the message string.
        /// </summary>
        /// <param name="message">The message.</param>
        public void AddMessageString(string message) { messageStrings.Add(message);}

        /// <summary>
        /// Determines whether [is old system].
        /// </summary>
        /// <returns><c>true</c> if [is old system]; otherwise, <c>false</c>.</returns>
        public bool IsOldSystem()
        {
            // Only three-piece names get both parts set to the flag, so this is true for units
            // built from them.
            if (systemName == PRE_123_ICS_FLAG && serialNumber == PRE_123_ICS_FLAG)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Given a file name, parses out the system name, and the
        /// instrument serial number. There are two formats.
        /// Old format:
        /// INSTRTYPE_SYSTEMNAT_uuuu.xml: UV_BENCH_0001.xml
        /// Acquity format
        /// 2614_SYSTEMNAME_nnnn-StatusDetail-Snapshot.xml
        /// 60KPUMP_SYSTEMNAME_nnnnnnnn-Config-Snapshot.xml
        /// CHM1234_SYSTEMNAME_nnnnnnnn-StatusDetail-Snapshot.xml
        /// CHM1234_SYSTEMNAME_nnnnnnnn-Config-Snapshot.xml
        /// SPM_BUILD87-3_XXXXXXXX-StatusDetail-Snapshot.xml
        /// SPM_BUILD87-3_XXXXXXXX-Config-Snapshot.xml
        /// WFC_SystemNameWFC01-Config-Snapshot
        /// </summary>
        /// <param name="shortFileName">Short name of the file.</param>
        /// <param name="systemName">Name of the system.</param>
        /// <param name="instrType">Type of the instr.</param>
        /// <param name="serialNumber">The serial number.</param>
        public static bool ParseFileName(string shortFileName, out string systemName,
            out string instrType, out string serialNumber)
        {
            // The outputs start empty, so a rejected name never leaves a null behind.
            systemName = "";
            instrType = "";
            serialNumber = "";
            char[] separators = FILE_SEPARATOR.ToCharArray();
            if (!IsStatusDetailFile(shortFileName) && !IsConfigFile(shortFileName))
                return false;

            string[] s = shortFileName.Split(separators);

            // Three-piece names such as "X_SYS_0001-Config-Snapshot.xml" split into [X_SYS_0001,
            // Config, Snapshot.xml]. The whole first piece becomes the type. The third piece must
            // be exactly "Snapshot.xml", with case counting.
            if (s.Length == 3)
            {   // Assumes old-style naming.
                if (s[2] != "Snapshot.xml")
                    return false;
                 instrType = s[0];
                 systemName = SystemUnit.PRE_123_ICS_FLAG;
                 serialNumber = SystemUnit.PRE_123_ICS_FLAG;
                return true;
            }

            // Example: "WFC-Config-LAB-2-ABC123.xml" gives type "WFC" and system "LAB-2". The
            // serial number is "ABC123". The second piece is never read.
            if (s.Length < 4)
                return false;
            instrType = s[0];
            int parts;
            for (parts = 2; parts < s.Length -1; parts++)
            {
                // The dashes removed by Split are put back between the middle pieces, so a system
                // name may itself contain dashes.
                if (systemName.Length > 0)
                    systemName = systemName + "-";
                systemName = systemName + s[parts];
            }
            // Any system name containing '~' rejects the whole file.
            if (systemName.IndexOf('~') != -1)
                return false;

            string lastPiece = s[s.Length-1];
            string lastPiece_lc = lastPiece.ToLower();
            // The extension check ignores case, so ".XML" passes. The serial number is cut at the
            // first ".xml" found, so "A.xml.xml" yields "A".
            if (!lastPiece_lc.EndsWith(SystemUnit.XML_EXTENSION))
                return false;

            serialNumber = lastPiece.Substring(0, lastPiece_lc.IndexOf(SystemUnit.XML_EXTENSION));

            return true;
        }
        /// <summary>
        /// Determines whether [is status detail file] [the specified short file name].
        /// </summary>
        /// <param name="shortFileName">Short name of the file.</param>
        /// <returns><c>true</c> if [is status detail file] [the specified short file name]; otherwise, <c>false</c>.</returns>
        public static bool IsStatusDetailFile(string shortFileName)
        {
            // The result must be greater than zero, so the marker counts only when at least one
            // character precedes it. The same holds for IsConfigFile.
            if (shortFileName.IndexOf(STATUSDETAIL_SUBSTRING) > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Determines whether [is config file] [the specified file info].
        /// </summary>
        /// <param name="shortFileName">Short name of the file.</param>
        /// <returns><c>true</c> if [is config file] [the specified file info]; otherwise, <c>false</c>.</returns>
        public static bool IsConfigFile(string shortFileName)
        {
            if (shortFileName.IndexOf(CONFIG_SUBSTRING) > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Determines whether [is config or status detail file] [the specified filename].
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns><c>true</c> if [is config or status detail file] [the specified filename]; otherwise, <c>false</c>.</returns>
        public static bool IsValidConfigOrStatusDetailFile(string filename)
        {
            string systemName, instrType, serialNumber;
            return(SystemUnit.ParseFileName(filename,
                       out systemName, out instrType, out serialNumber));
        }

        /// <summary>
        /// Determines whether [is new status detail file] [the specified file name].
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns><c>true</c> if [is new status detail file] [the specified file name]; otherwise, <c>false</c>.</returns>
        public static bool IsNewStatusDetailFile(string fileName)
        {
            String systemName, instrType, serialNumber;
            if (SystemUnit.ParseFileName(fileName, out systemName,
                out instrType,
                out serialNumber))
            {
                // Only names parsed by the four-or-more-piece branch pass, because three-piece
                // names get the flag in both parts.
                if (fileName.IndexOf(STATUSDETAIL_SUBSTRING) != -1
                    && systemName != SystemUnit.PRE_123_ICS_FLAG &&
                    serialNumber != SystemUnit.PRE_123_ICS_FLAG)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the object's  name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Fields are separated by tabs and include the Complete state.
            return "System Name: " + systemName + "\t" + "Instrument Type:"
                    + instrType + "\t" + "SerialNum: " + serialNumber
                    + "\t" + "Complete:" + Complete;
        }
    }
}
