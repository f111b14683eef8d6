namespace AcquityLog
{
    using System;
    using Microsoft.Win32;
    using System.IO;

    ///////////////////////////////////////////////////////////////////////////////////////////////
    // 
    //      FILE NAME   :  AcquityLogRegistry.cs
    // 
    //      PURPOSE     :  To read values from the Registry for Acquity Log usage
    //
    ///////////////////////////////////////////////////////////////////////////////////////////////

    ///<summary>
    /// The AcquityLogRegistry is responsible for all the Registry calls that Acquity Log makes. 
    /// It is a self-contained class for that purpose and is used only by Acquity Log. 
    /// All Registry access is mapped here.
    ///</summary>
    public class AcquityLogRegistry
    {
        private const string LOGCOLLECTION = "Configuration";
        private const string PERIODMINS = "Checking Period Mins";
        private const string LOGSENDPERIOD = "Log Sending Period Mins";
        private const string LOGFILEKEY = "CI Log File";
        private const string LOGFILEKEY2 = "CI Log File Generic";
        private const string SYSTEMTOPO = "System Topology File";
        private const string DEBUGINFOON = "Collect Debug Info";
        private const string REG_PREFIX = "Software\\Waters\\ConnectionsInsight";
        private const string MASSLYNX_REG_PREFIX = "Software\\Waters\\ConnectionsInsight\\MassLynx";
        private const string INSTRUMENT_REG_PREFIX = "Software\\Waters\\Instruments";
        private const string SLASH = "\\";
        private const string ALARM_TXT_FILE = "AlarmTxtFile";
        private const string HTML = "HTML";
        private const string HTMLDIRECTORYKey = "HTMLDirectory";
        private const string ALARMLOGFILEKEY = "AlarmLogFile";
        private const string STATUS_SUFFIX = "-StatusDetail-Snapshot.xml";
        private const string CONFIG_SUFFIX = "-Config-Snapshot.xml";
        private const string _W2200Long = "AcquitySM";			// Acquity SM
        private const string _WVHPLong =  "AcquityBSM";          // Acquity BSM
        private const string _V2487Long = "AcquityTUV";      // Acquity TUV
        private const string _PDALong =   "AcquityPDA";      // Acquity PDA
        private const string _ELSDLong =  "AcquityELSD";     // Acquity ELSD
        private const string _W2200Short = "ACQ-SM";
        private const string _WVHPShort =  "ACQ-BSM";
        private const string _V2487Short = "ACQ-TUV";
        private const string _PDAShort =   "ACQ-PDA";
        private const string _ELSDShort =  "ACQ-ELSD";
        private const string INJECTCOUNTKey = "InjectionCount";
        private const string NEWLINE = "\n";
        private const string TAB = "\t";
        private const string AlarmLogFileRelPath = "\\Log\\alarm.txt";

        public string               // if not _OK then file is invalid!
            pumpStatusFile,
            tuvStatusFile,
            autoSampStatusFile,
            pdaStatusFile, 
            elsdStatusFile;
        public string               // if not _OK then file is invalid!
            pumpConfigFile,
            tuvConfigFile,
            autoSampConfigFile,
            pdaConfigFile,
            elsdConfigFile;
        public string
            alarmFile = @"C:\Empower\Instruments\Log\Alarm.txt";
        public int                  // minutes between checking for alarms from the logs
            alarmCheckingInterval = 1;
        public int                  // minutes between sending logs to CIS URL
            logSendingPeriod = 720;
        public bool debugOn;
        public int massLynxInjectionCount = -1;
        public string				logFile = @"C:\ConnectionsInsight\logs\ACQuityLog.xml";
        public string       		logFile2 = @"C:\ConnectionsInsight\logs_generic\AcquityLog2.xml";
        public string       		systemTopoFile = @"C:\ConnectionsInsight\logs_generic\SystemTopology.xml";
        public string               instrHTMLPath = @"C:\Empower\Instruments\HTML";
        public bool     ok;

        ///<summary>
        /// The constructor reads the instrument settings and the log collection settings from the registry.
        ///</summary>
        public AcquityLogRegistry()
        {
            // Runs before the log settings so a registry alarm path replaces the field default,
            // but the result is discarded and a failure here does not clear ok.
            ReadCIRegistryValues();
            // ok reflects only the log collection settings; when false, some fields may hold
            // registry values and the rest their field defaults.
            ok = ReadLogRegistryValues();
        }

        /// <summary>
        /// Reads the global settings under the Configuration subkey, or creates the subkey filled
        /// with the current field values when it is absent. Returns false only if the key cannot be
        /// opened for writing or an exception escapes.
        /// </summary>
        public bool ReadLogRegistryValues()
        {
            // values are not stored by Unit no - they are global.

            try
            {
                RegistryKey subkey = Registry.LocalMachine.OpenSubKey(REG_PREFIX + SLASH + LOGCOLLECTION);
                if (subkey == null) {
                    // Opening a missing subkey returns null rather than throwing, so the key is
                    // created first and then reopened writable before any SetValue call.
                    Registry.LocalMachine.CreateSubKey(REG_PREFIX + SLASH + LOGCOLLECTION).Close();
                    subkey = Registry.LocalMachine.OpenSubKey(REG_PREFIX + SLASH + LOGCOLLECTION, true);
                    if (subkey == null) {
						return false;
					}
                    // checking alarms at least at this interval
                    subkey.SetValue(PERIODMINS, this.alarmCheckingInterval);
                    // sending logs to CIS at least at this interval
                    subkey.SetValue(LOGSENDPERIOD, this.logSendingPeriod);
                    // where to output the Acquity log file
                    subkey.SetValue(LOGFILEKEY, this.logFile);
                    // The generic log path is seeded alongside the main one so both stay present
                    // in a newly created key.
                    subkey.SetValue(LOGFILEKEY2, this.logFile2);
                    // where to read the alarm text file
                    subkey.SetValue(ALARM_TXT_FILE, this.alarmFile);
                    // where to output the system topology file
                    subkey.SetValue(SYSTEMTOPO, this.systemTopoFile);
                    // debug info prints
                    subkey.SetValue(DEBUGINFOON, 0);
                } else {
                    // checking alarms at least at this interval
                    alarmCheckingInterval = ReadRegistryValueDefault(REG_PREFIX + SLASH + LOGCOLLECTION, PERIODMINS, alarmCheckingInterval);
                    // where to output the Acquity log file 
                    logFile = ReadRegistryValueDefault(REG_PREFIX + SLASH + LOGCOLLECTION, LOGFILEKEY, logFile);
                    // Each ReadRegistryValueDefault call writes its default back when the value is
                    // missing, so a partly filled key is completed value by value.
                    logFile2 = ReadRegistryValueDefault(REG_PREFIX + SLASH + LOGCOLLECTION, LOGFILEKEY2, logFile2);
                    // where to output the system topology file
                    systemTopoFile = ReadRegistryValueDefault(REG_PREFIX + SLASH + LOGCOLLECTION, SYSTEMTOPO, systemTopoFile);
                    // sending logs to CIS at least at this interval
                    logSendingPeriod = ReadRegistryValueDefault(REG_PREFIX + SLASH + LOGCOLLECTION, LOGSENDPERIOD, logSendingPeriod);
                    // debug info prints
                    int tmp = ReadRegistryValueDefault(REG_PREFIX + SLASH + LOGCOLLECTION, DEBUGINFOON, debugOn ? 1 : 0);
                    // Only the value 1 turns debug on; 2 or -1 leave it off.
                    debugOn = (tmp == 1);
                }
                subkey.Close();
            }
            // handling exception
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the injection count from the MassLynx key. Returns false when the key, the value
        /// or an integer parse is missing or fails; after a failed parse massLynxInjectionCount is
        /// 0, not its initial -1.
        /// </summary>
        public bool ReadMassLynxRegistryValues()
        {
            string regVal = null;
            try
            {
                using (RegistryKey mlKey = Registry.LocalMachine.OpenSubKey(MASSLYNX_REG_PREFIX))
                {
                    if (mlKey != null)
                    {
                        //Injection Count
                        if (!ReadRegistryValue(mlKey, INJECTCOUNTKey, out regVal)) return false;
                        // The value is read as a string, so a DWORD stored here makes the string
                        // read fail and this method returns false.
                        if (!int.TryParse(regVal, out massLynxInjectionCount)) return false;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the instrument HTML directory and alarm file path. Without HTMLDirectory the
        /// method stops and alarmFile keeps its previous value.
        /// </summary>
        public bool ReadCIRegistryValues()
        {
            string regExString = null;
            try
            {
                using (RegistryKey instKey = Registry.LocalMachine.OpenSubKey(INSTRUMENT_REG_PREFIX))
                {
                    if (instKey != null)
                    {
                        //get the instrument HTML path
                        if (!ReadRegistryValue(instKey, HTMLDIRECTORYKey, out regExString)) return false;      
                        // Runs before the alarm fallback below, because that fallback is built
                        // from this path.
                        instrHTMLPath = regExString;
                        
                        //Alarm Log file
                        if (ReadRegistryValue(instKey, ALARMLOGFILEKEY, out regExString)) alarmFile = regExString;
                        else alarmFile = instrHTMLPath.Substring(0, instrHTMLPath.LastIndexOf('\\')) + AlarmLogFileRelPath;                          
                    }
                    else
                    {
                        return false;
                    }                    
                }                
            }
            catch (Exception)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Fails, leaving an empty string, when the value is missing (the null Clone throws) or is
        /// not a string.
        /// </summary>
        private bool ReadRegistryValue(RegistryKey subkey, string valIdent, out string outValue)
        {
            bool OK = false;
            outValue = "";
            try
            {
                // A missing value yields null, which the Clone on the next line turns into an
                // exception caught below.
                string tmpVal = (string)subkey.GetValue(valIdent);
                outValue = (string)tmpVal.Clone();
                OK = true;
            }
            catch
            {
                OK = false;
            }

            return OK;
        }

        /// <summary>
        /// Fails, leaving 0, when the value is missing or not stored as a 32-bit integer.
        /// </summary>
        private bool ReadRegistryValue(RegistryKey subkey, string valIdent, out int outValue)
        {
            bool OK = false;
            outValue = 0;
            try
            {
                outValue = (int)subkey.GetValue(valIdent);
                OK = true;
            }
            catch (Exception)
            {
                OK = false;
            }

            return OK;
        }

        /// <summary>
        /// Returns the stored string, or writes defVal and returns it when the value is missing. A
        /// non-string value throws on the cast and falls back to defVal without overwriting it.
        /// </summary>
        private static string ReadRegistryValueDefault(string subkey, string valIdent, string defVal)
        {
            string resVal;
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(subkey))
                {
                    resVal = (string)regKey.GetValue(valIdent);
                }
                if (resVal == null) {
                    using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(subkey, true))
                    {
                        regKey.SetValue(valIdent, defVal);
                    }
                    resVal = defVal;
                }
            }
            catch (System.Exception)
            {
                resVal = defVal;
            }

            return resVal;
        }

        /// <summary>
        /// Any read failure, including a value of another type, overwrites the registry value with
        /// defVal. If the subkey cannot be opened writable, the exception leaves this method.
        /// </summary>
        private static int ReadRegistryValueDefault(string subkey, string valIdent, int defVal)
        {
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(subkey ))
                {
                    return (int)regKey.GetValue(valIdent);
                }
            }
            catch (System.Exception)
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(subkey, true))
                {
                    regKey.SetValue(valIdent, defVal);
                }
                return defVal;
            }
        }

        /// <summary>
        /// Checks the currently configured path, which may be the registry value, the path derived
        /// from the HTML directory, or the field default.
        /// </summary>
        public bool AlarmFileExists()
        {
            FileInfo fileInfo = new FileInfo(alarmFile);
            if (fileInfo.Exists) 
                return true;
            else return false;
        }

		public string W2200Long
		{
			get
			{
				return _W2200Long;
			}
		}

		public string WVHPLong
		{
			get
			{
				return _WVHPLong;
			}
		}

		public string V2487Long
		{
			get
			{
				return _V2487Long;
			}
		}

		public string PDALong
		{
			get
			{
				return _PDALong;
			}
		}

		// the registry values are to be used for the system topology
		public string ELSDLong
		{
			get
			{
				return _ELSDLong;
			}
		}

		public string W2200Short
		{
			get
			{
				return _W2200Short;
			}
		}

		public string WVHPShort
		{
			get
			{
				return _WVHPShort;
			}
		}

		public string V2487Short
		{
			get
			{
				return _V2487Short;
			}
		}

		public string PDAShort
		{
			get
			{
				return _PDAShort;
			}
		}

		// the registry values are to be used for the system topology
		public string ELSDShort
		{
			get
			{
				return _ELSDShort;
			}
		}

    }//end AcquityLogRegistry class
}//end AcquityLog namespace
