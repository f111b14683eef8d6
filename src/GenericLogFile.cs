/*
 * Builds three log files from instrument configuration, status-detail and alarm data.
 * CreateLogFile drives the work: it copies each unit's config and status-detail files under one
 * shared mutex, loads them into unitCollection, drops duplicate units, then drains the alarm file
 * under a second mutex into messageQueue. CollectMessageStrings routes each alarm to a unit or to
 * one of two orphan lists. It then writes an XML log of the newer units, a serialized Log object
 * for the older module kinds, and a topology file grouping units by system name. The orphan lists
 * are shared: the new log reads them first and the backward-compatible writer clears them, so that
 * order matters.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.Versioning;
using System.Xml;
using System.Threading;
using System.Diagnostics;
using MutexSecurity;
using Microsoft.Win32;

namespace AcquityLog
{
	public class GenericLogFile
	{
        #region Constants

        private const string LOG_TAG = "Log";
		private const string GENERIC_INSTRUMENT_TAG = "GenericInstrument";
		private const string CONFIG_TAG = "Config";
		private const string STATUSDETAIL_TAG = "StatusDetail";
		private const string COMMON_TAG = "Common";
		private const string MODULE_NAME_TAG = "ModuleName";
		private const string SERIAL_NUMBER_TAG = "SerialNumber";
		private const string SYSTEM_NAME_TAG = "SystemName";
		private const string MESSAGE_STRINGS_TAG = "MessageStrings";
		private const string MESSAGE_TAG = "Message";
		private const string SYSTEMS_TAG = "Systems";
		private const string SYSTEM_TAG = "System";
		private const string MODULE_TAG = "Module";
		private const string UNKNOWN = "Unknown";
		private const string SERVICE_TAG = "[Service]";

		/// <summary>
		/// DoesLogFolderExist creates the main and old folders when they are missing, and creates
		/// the new folder only when asked to.
		/// </summary>
		private const string CONNECTIONS_INSIGHT_LOG_FOLDER_MAIN = "C:\\ConnectionsInsight";
        private const string CONNECTIONS_INSIGHT_LOG_FOLDER_OLD = "C:\\ConnectionsInsight\\logs";
        private const string CONNECTIONS_INSIGHT_LOG_FOLDER_NEW = "C:\\ConnectionsInsight\\logs_generic";
        private const string CDS_TAG = "CDS";
        private const string CDS_MESSAGES_TAG = "CDSMessages";
        /// <summary>
        /// The serial number for orphan messages is read from this file with SERIAL_NUMBER_XPATH.
        /// Any failure leaves it as UNKNOWN.
        /// </summary>
        private const string SITEMAP_XML_PATH = @"C:\Program Files\ConnectionsInsight\qsa\etc\sitemap.xml";
        private const string SERIAL_NUMBER_XPATH = @"/ModificationMap/replace/text[@symbol='__SA_ASSET_NAME__']";
        /// <summary>
        /// Appended to orphan messages only in the backward-compatible file, where they are folded
        /// into one unit's error list.
        /// </summary>
        private const string OTHER_COMPONENT_SUFFIX = " [OtherComponent]";
        #endregion

        #region Member Variables

        /// <summary>
        /// Names passed to MutexCreator. The alarm mutex guards reading and deleting the alarm
        /// file; the other guards copying config and status files.
        /// </summary>
        public const string ALARMFILEMUTEXNAME = "TELLARAALARMLOG";
		public const string CONFIGSTATUSMUTEXNAME = "TELLARACONFIG_STATUS";
        private SystemUnitCollection unitCollection;
		private AcquityLogRegistry registry;
		/// <summary>
		/// Raw non-empty alarm lines, filled by ReadInAlarmFile and fully drained by
		/// CollectMessageStrings.
		/// </summary>
		private Queue messageQueue = new Queue();
		/// <summary>
		/// Alarms matched to no unit. WriteOrphanMessages writes them, then
		/// CreateBackwardCompatibleLogFile consumes and clears them.
		/// </summary>
		private ArrayList unknownMessageQueue = new ArrayList();
        /// <summary>
        /// Alarms matched to a unit whose short name is not one of the five registry short names.
        /// Only the backward-compatible file uses them.
        /// </summary>
        private ArrayList newInstrMessageQueue = new ArrayList();
        private AcquityModuleFiles moduleFiles;
		private Mutex alarmFileMutex;
		private Mutex configStatusMutex;
        /// <summary>
        /// Static, so it is shared by all instances. Once set true it is not checked again for the
        /// life of the process, while a false result is rechecked on every call.
        /// </summary>
        private static bool bIsMassLynx = false;
        private static bool bIsEmpower = false;
        #endregion

        #region Constructors
		/// <summary>
		/// Sets up an empty unit collection and both mutexes. The module files object is created
		/// later, on each CreateLogFile call.
		/// </summary>
		public GenericLogFile( AcquityLogRegistry reg )
		{
			unitCollection = new SystemUnitCollection();
			registry = reg;
			CreateAlarmFileMutex();
			CreateConfigStatusMutex();
		}

		private void CreateAlarmFileMutex()
		{
			alarmFileMutex = new Mutex();
			MutexSecurity.MutexCreator mutexCreator = new MutexSecurity.MutexCreator();
			// The Mutex wrapper's handle is replaced with the one MutexCreator returns for this
			// name; LockMutex and UnLockMutex then wait on and release that handle.
			alarmFileMutex.Handle = mutexCreator.CreateMutexNoSecurity( false, ALARMFILEMUTEXNAME);
		}
		private void CreateConfigStatusMutex()
		{
			configStatusMutex = new Mutex();
			MutexSecurity.MutexCreator mutexCreator = new MutexSecurity.MutexCreator();
			configStatusMutex.Handle = mutexCreator.CreateMutexNoSecurity( false, CONFIGSTATUSMUTEXNAME);
		}
        #endregion

        #region LogFile Creation
        /// <summary>
        /// firstCall is only passed on to the copy step. If the main or old log folder can't be
        /// found or created, nothing at all is done.
        /// </summary>
        public void CreateLogFile(bool firstCall)
		{
            //If program files\...\logs this version of publisher cannot run on any other locations
            if (!DoesLogFolderExist(false))
            {
                //Take no action if the program doesn't exist on this machine.
                return;
            }

			StopWatchTimer overallTimer = new StopWatchTimer();
			overallTimer.StartTimer();

			// Rebuilt on each pass from the registry's HTML path, so file lists from an earlier
			// call are not reused.
			moduleFiles = new AcquityModuleFiles(registry.instrHTMLPath);

			//Get file information of each instrument from the static location
			StopWatchTimer copyTimer = new StopWatchTimer();
			copyTimer.StartTimer();
			// After the 10 second timeout the copy is skipped, and the files wait for a later pass.
			if (LockMutex(configStatusMutex))
			{
				// The mutex is passed in as well, and UnLockMutex runs only after the copy
				// returns, so the lock covers the whole copy.
				moduleFiles.CopyStatusDetailAndConfigFilesToTempDir(configStatusMutex, firstCall);
				UnLockMutex(configStatusMutex);
			}

			Console.WriteLine("Seconds to copy files: " + copyTimer.EndTimer().ToString());

			// Fills unitCollection; this runs whether or not the copy step got the lock.
			moduleFiles.GetEachConfigAndStatusDetailFromTempLocation(unitCollection);
            // Runs after all units are loaded, since it compares every pair of them.
            RemoveDuplicateInstruments();

            //Get the alarm file
			StopWatchTimer alarmTimer = new StopWatchTimer();
			alarmTimer.StartTimer();
			// Reading and deleting happen together under the lock. If the lock isn't taken within
			// 10 seconds, messageQueue stays empty, because CollectMessageStrings drained it last
			// pass, so no alarms are routed now and the file stays for a later pass.
			if (LockMutex(alarmFileMutex))
			{
				ReadInAlarmFile();
				UnLockMutex(alarmFileMutex);
			}
			Console.WriteLine("Time to read alarms: " + alarmTimer.EndTimer().ToString());

            //associate error strings to individual system units
			CollectMessageStrings();

			//Write out the Log File
            if (DoesLogFolderExist(true))
            {
                // Append is false, so the new-format log is rewritten from scratch each pass.
                StreamWriter textOut = new StreamWriter(registry.logFile2, false);
                XmlTextWriter xmlWriter = new XmlTextWriter(textOut);
                xmlWriter.WriteStartDocument();

                xmlWriter.WriteStartElement(LOG_TAG);

                foreach (SystemUnit unit in unitCollection.systemUnitArray)
                {
                    // Only complete, newer units go here; old-system units are written by
                    // CreateBackwardCompatibleLogFile instead.
                    if (unit.Complete && (false == unit.IsOldSystem()))
                    {
                        xmlWriter.WriteStartElement(GENERIC_INSTRUMENT_TAG);
                        WriteCommonData(unit, xmlWriter);
                        WriteConfigFile(unit.ConfigFile.FullName, xmlWriter); //Fill in data
                        WriteStatusDetailFile(unit.StatusDetailFile.FullName, xmlWriter);
                        WriteErrorMessages(unit, xmlWriter);
                        xmlWriter.WriteEndElement();
                    }
                }

                // Adds one fixed extra entry, with an injection count from the registry, when
                // IsMassLynx() finds its process.
                if (this.IsMassLynx() == true)
                {
                    xmlWriter.WriteStartElement(GENERIC_INSTRUMENT_TAG);
                    WriteCommonData(xmlWriter, "MassLynx", "MassLynx", "None");
                    WriteMassLynxStatusDetail(xmlWriter);
                    xmlWriter.WriteEndElement();
                }
                // Must run before CreateBackwardCompatibleLogFile, which clears
                // unknownMessageQueue after using it.
                WriteOrphanMessages(xmlWriter);

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
                xmlWriter.Close();
            }

            //Create old backward compatible log file
            CreateBackwardCompatibleLogFile();

            //Create system topology file
            if (DoesLogFolderExist(true))
            {
                // The topology file is written only when the new folder exists or could be
                // created.
                CreateSystemTopoFile();
            }

			Console.WriteLine("Total time for Processing: " + overallTimer.EndTimer().ToString());
			Console.WriteLine(unitCollection.ToString());
		}

        private bool IsMassLynx()
        {
            if (bIsMassLynx == false) // Only check once per install.
            {
                bIsMassLynx = IsProcessRunning("InletKernel.exe");
            }
            return bIsMassLynx;
        }
        private bool IsEmpower()
        {
            if (bIsEmpower == false) // Only check once per install.
            {
                bIsEmpower = IsProcessRunning("InstrumentServer.exe");
            }
            return bIsEmpower;
        }

        /// <summary>
        /// Lists the files in shortName's directory that match its file name and returns the first
        /// match's name, without the directory, or an empty string when nothing matches.
        /// Directory.GetFiles matches 8.3 short names as well and returns the stored long name, so
        /// a name such as LONGNA~1.EXE comes back in its long form.
        /// </summary>
        public static String ToLongName(String shortName)
        {
            String directory = Path.GetDirectoryName(shortName);
            String pattern = Path.GetFileName(shortName);
            String[] fileArray = Directory.GetFiles(directory, pattern);
            String result = "";
            if (fileArray.Length > 0)
            {
                result = Path.GetFileName(fileArray[0]);
            }
            return result;
        }
        /// <summary>
        /// Compares only the lowercase file name of each process's main module with proc, so a
        /// module named X.exe in any folder matches "x.exe". Returns on the first match.
        /// </summary>
        static bool IsProcessRunning(string proc)
        {// Do not prefix with a path, just the actual process name i.e. "notepad.exe"
            proc = proc.ToLower();
            Process[] processes = Process.GetProcesses();
            foreach (Process checkProc in processes)
            {
                try
                {
                    // Any exception from reading the module or resolving its name makes the empty
                    // catch below skip that process.
                    ProcessModule processModule = checkProc.MainModule;
                    String fullPath = processModule.FileName;
                    string processPath = ToLongName(fullPath).ToLower();
                    if (processPath == proc)
                    {
                        return true;
                    }
                }
                catch (Exception)
                { } // If fails it's either a short name issue, or we don't have permission to see they attribute.  Either way, we can't compare names.
            }
            return false;
        }

        /// <summary>
        /// Reloads the registry values on each call so the written count is current.
        /// </summary>
        private void WriteMassLynxStatusDetail(XmlTextWriter xwriter)
		{
			xwriter.WriteStartElement(STATUSDETAIL_TAG);
			xwriter.WriteStartElement("InjectionCount"); // WKS-22008 Changed to Tag name in the new XML schema, while correcting value.
            registry.ReadMassLynxRegistryValues();
			xwriter.WriteString(registry.massLynxInjectionCount.ToString());
			xwriter.WriteEndElement();
			xwriter.WriteEndElement();
		}

		/// <summary>
		/// Writes nothing when every alarm found a unit. Otherwise it builds one GenericInstrument
		/// entry with system name CDS_TAG, module CDSMessages and the serial number from
		/// ReadConnectionsInsightSerialNumber, which stays UNKNOWN if it can't be read.
		/// newInstrMessageQueue is not written here.
		/// </summary>
		private void WriteOrphanMessages(XmlTextWriter xwriter)
		{//CDS messages that are not attached to a module: System Page Size, Backup error messages, etc.
            if (unknownMessageQueue.Count != 0)
            {
                string ciSerialNumber = UNKNOWN;
                ReadConnectionsInsightSerialNumber(out ciSerialNumber);
                xwriter.WriteStartElement(GENERIC_INSTRUMENT_TAG);
                xwriter.WriteStartElement(COMMON_TAG);
                xwriter.WriteStartElement(SYSTEM_NAME_TAG);
                xwriter.WriteString(CDS_TAG);
                xwriter.WriteEndElement();
                xwriter.WriteStartElement(MODULE_NAME_TAG);
                xwriter.WriteString(CDS_MESSAGES_TAG);
                xwriter.WriteEndElement();
                xwriter.WriteStartElement(SERIAL_NUMBER_TAG);
                xwriter.WriteString(ciSerialNumber);
                xwriter.WriteEndElement(); //serial number tag
                xwriter.WriteEndElement(); //common tag
                xwriter.WriteStartElement(MESSAGE_STRINGS_TAG);
                for (int i = 0; i < unknownMessageQueue.Count; i++)
                {
                    xwriter.WriteStartElement(MESSAGE_TAG);
                    xwriter.WriteString((string)unknownMessageQueue[i]);
                    xwriter.WriteEndElement();
                }
                xwriter.WriteEndElement(); //message strings tag
                //Fill in these with generated "nothing configured"
                xwriter.WriteStartElement(CONFIG_TAG);
                xwriter.WriteEndElement();
                xwriter.WriteStartElement(STATUSDETAIL_TAG);
                xwriter.WriteEndElement();
            }
		}

		//Reads in a Config file and writes out <Config>..</Config>
		private void WriteConfigFile(string path, XmlTextWriter xwriter)
		{
			// Copies the inner XML of the file's root element unchanged, so the root's own tag is
			// replaced by Config.
			xwriter.WriteStartElement(CONFIG_TAG);
			StreamReader streamReader = new StreamReader(path);

			XmlTextReader xmlReader = new XmlTextReader(streamReader);
			// With no resolver, references in the file to external resources are not fetched while
			// reading.
			xmlReader.XmlResolver = null;
			xmlReader.MoveToContent();
			string configXml = xmlReader.ReadInnerXml();
			// WriteRaw does no escaping or checking, so the output is well-formed only if the
			// source file's contents were.
			xwriter.WriteRaw(configXml);
			xmlReader.Close();
			streamReader.Close();

			xwriter.WriteEndElement();
		}

		private void WriteStatusDetailFile(string path, XmlTextWriter xwriter)
		{
			// Works like WriteConfigFile, but wraps the root's contents in StatusDetail instead.
			xwriter.WriteStartElement(STATUSDETAIL_TAG);
			StreamReader streamReader = new StreamReader(path);

			XmlTextReader xmlReader = new XmlTextReader(streamReader);
			xmlReader.XmlResolver = null;
			xmlReader.MoveToContent();
			string statusDetailXml = xmlReader.ReadInnerXml();
			xwriter.WriteRaw(statusDetailXml);
			xmlReader.Close();
			streamReader.Close();

			xwriter.WriteEndElement();
		}

        /// <summary>
        /// Writes the Common element that starts every GenericInstrument entry: system name, module
        /// name and serial number, in that order.
        /// </summary>
        private void WriteCommonData(XmlTextWriter xwriter, string systemName, string instrumentType, string serialNumber)
        {
            xwriter.WriteStartElement(COMMON_TAG);
            xwriter.WriteStartElement(SYSTEM_NAME_TAG);
            xwriter.WriteString(systemName);
            xwriter.WriteEndElement();
            xwriter.WriteStartElement(MODULE_NAME_TAG);
            xwriter.WriteString(instrumentType);
            xwriter.WriteEndElement();
            xwriter.WriteStartElement(SERIAL_NUMBER_TAG);
            xwriter.WriteString(serialNumber);
            xwriter.WriteEndElement(); //serial number tag
            xwriter.WriteEndElement(); //common tag
        }

        /// <summary>
        /// Takes the serial number from a SerialNumber child of the config file's root. If the file
        /// can't be parsed, or the child is missing so the indexer yields null and InnerText
        /// throws, the serial number stays empty.
        /// </summary>
        private void WriteCommonData( SystemUnit unit, XmlTextWriter xwriter)
        {
            bool success = false;
            XmlNode resultsRoot = null;
            string serialNumber = "";
            success = ObtainXMLRootNode(unit.ConfigFile.FullName, out resultsRoot);
            if (success)
            {
                try
                {
                    serialNumber = resultsRoot[SERIAL_NUMBER_TAG].InnerText;
                }
                catch
                { }
            }
            WriteCommonData(xwriter, unit.SystemName, unit.InstrumentType, serialNumber);
        }

        /// <summary>
        /// Writes one Message element per entry, in the order CollectMessageStrings added them; an
        /// empty list gives an empty MessageStrings element.
        /// </summary>
        private void WriteErrorMessages(SystemUnit unit, XmlTextWriter xwriter)
        {
            ArrayList tmpMessageStrings = unit.MessageStrings;
            xwriter.WriteStartElement(MESSAGE_STRINGS_TAG);
            for (int i = 0; i < tmpMessageStrings.Count; i++)
            {
                String tmpString = (String)tmpMessageStrings[i];
                xwriter.WriteStartElement(MESSAGE_TAG);
                xwriter.WriteString(tmpString);
                xwriter.WriteEndElement();
            }
            xwriter.WriteEndElement();
        }

        /// <summary>
        /// Reads the whole file and parses it into a DOM. Returns false, with resultsRoot null, if
        /// reading or parsing throws.
        /// </summary>
        private bool ObtainXMLRootNode(string fileFullPath, out XmlNode resultsRoot)
        {
            resultsRoot = null;
            try
            {
                String xmltext = "";
                StreamReader streamReader = System.IO.File.OpenText(fileFullPath);
                xmltext = streamReader.ReadToEnd();
                streamReader.Close();
                if (xmltext != null || xmltext != "")
                {
                    XmlDocument doc = new XmlDocument();
                    // No resolver, so external references in the file are not fetched.
                    doc.XmlResolver = null;
                    doc.LoadXml(xmltext);
                    resultsRoot = doc.DocumentElement;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
			return true;
		}

		//INPUT: Nothing (Uses registry.alarmFile)
		//OUTPUT: A list of messages (messageQueue)
		//Find current alarm file information
		private void ReadInAlarmFile()
		{
			// Cleared first so that only lines from this read are routed, even when the file is
			// missing.
			messageQueue.Clear();
			//found alarm file
			if (registry.AlarmFileExists())
			{
				String nextLine;
                FileInfo alarmFileInfo;
                StreamReader sr;
                try
                {
                    // If the file can't be opened, the method returns with an empty queue and the
                    // pass continues with no alarms.
                    alarmFileInfo = new FileInfo(@registry.alarmFile);
                    sr = alarmFileInfo.OpenText();
                }
                catch
                {
                    // A locking issue with the DevTeam's shared LAN partition caused an I/O error.  Don't crash because of it.
                    return;
                }

                while ((nextLine = sr.ReadLine()) != null)
				{
					// Blank lines are skipped.
					if (nextLine.Length > 0)
					{
						messageQueue.Enqueue(nextLine);
					}
				}

				sr.Close();

				// The file is deleted after reading, so each alarm line is routed in one pass
				// only.
				alarmFileInfo.Delete();
			}
		}

		//INPUT: alarm file strings (messageQueue)
		//OUTPUT: <message string> assigned to each unit
		public void CollectMessageStrings()
		{
			// Both orphan lists are rebuilt from scratch on each pass.
			unknownMessageQueue.Clear();
            newInstrMessageQueue.Clear();

            while (messageQueue.Count > 0)
			{
				string alarm = (string)messageQueue.Dequeue();

				string message = "";
				string systemName = "";
				string shortName = "";
				string serialNumber = "";
				bool found = false;

				if (ParseMessageString(alarm, out message, out systemName, out shortName, out serialNumber))
				{
					foreach (SystemUnit unit in unitCollection.systemUnitArray)
					{
						// Only the first match is used; later units with the same name and serial
						// get nothing.
						if (unit.Complete && unit.SameSystemName(systemName) && unit.SameSerialNumber(serialNumber))
						{
							unit.AddMessageString(message);
							found = true;

                            // Only the raw alarm copy is tagged here; the parsed message got its
                            // tag inside ParseMessageString.
                            if (alarm.IndexOf(SERVICE_TAG) == -1)
                            {
                                alarm += " [Service]";
                            }

                            if ((shortName == registry.W2200Short) || (shortName == registry.WVHPShort) || (shortName == registry.V2487Short) || (shortName == registry.PDAShort) || (shortName == registry.ELSDShort))
                            {
                                //It's an instrument supported already!
                                break;
                            }
                            else
                            {
                                newInstrMessageQueue.Add(alarm);
                                break;
                            }
						}
					}

                    //If the attempt to find a system unit based on system name and serial number fails, then attempt by serial number only
                    if (found == false)
                    {
                        //This looks over all the actually configured system units.
                        foreach (SystemUnit unit in unitCollection.systemUnitArray)
                        {
                            //if we find a component for the current serial number then add it
                            if (unit.Complete && unit.SameSerialNumber(serialNumber))
                            {
                                unit.AddMessageString(message);
                                found = true;
                                if (alarm.IndexOf(SERVICE_TAG) == -1)
                                {
                                    alarm += " [Service]";
                                }

                                if ((shortName == registry.W2200Short) || (shortName == registry.WVHPShort) || (shortName == registry.V2487Short) || (shortName == registry.PDAShort) || (shortName == registry.ELSDShort))
                                {
                                    //It's an instrument supported already!
                                    break;
                                }
                                else
                                {
                                    newInstrMessageQueue.Add(alarm);
                                    break;
                                }
                            }
                        }
                    }
				}

                //This section is a legacy work-around to assign messages to instruments which do not report serial numbers natively.
				else if (alarm.IndexOf(registry.W2200Short) >= 0)
				{
					// Reached only when parsing fails. The else-if chain picks the first known
					// short name that appears anywhere in the alarm, and only that kind's
					// old-system units are tried. If no such unit exists, the alarm falls through
					// to unknown.
					foreach (SystemUnit unit in unitCollection.systemUnitArray)
					{
						if (unit.Complete && unit.IsShortName(registry.W2200Short) && unit.IsOldSystem())
						{
							// The prefix is removed only when the alarm starts with the short
							// name. With short name SM, "SM fault" becomes " fault", keeping the
							// leading space.
							if (alarm.StartsWith(registry.W2200Short)) alarm = alarm.Substring(registry.W2200Short.Length);

							if (alarm.IndexOf(SERVICE_TAG) == -1)
							{
								alarm += " [Service]";
							}

							unit.AddMessageString(alarm);
							found = true;
							break;
						}
					}
				}
				else if (alarm.IndexOf(registry.WVHPShort) >= 0)
				{
					foreach (SystemUnit unit in unitCollection.systemUnitArray)
					{
						if (unit.Complete && unit.IsShortName(registry.WVHPShort) && unit.IsOldSystem())
						{
							if (alarm.StartsWith(registry.WVHPShort)) alarm = alarm.Substring(registry.WVHPShort.Length);

							if (alarm.IndexOf(SERVICE_TAG) == -1)
							{
								alarm += " [Service]";
							}


							unit.AddMessageString(alarm);
							found = true;
							break;
						}
					}
				}
				else if (alarm.IndexOf(registry.V2487Short) >= 0)
				{
					foreach (SystemUnit unit in unitCollection.systemUnitArray)
					{
						if (unit.Complete && unit.IsShortName(registry.V2487Short) && unit.IsOldSystem())
						{
							if (alarm.StartsWith(registry.V2487Short)) alarm = alarm.Substring(registry.V2487Short.Length);

							if (alarm.IndexOf(SERVICE_TAG) == -1)
							{
								alarm += " [Service]";
							}


							unit.AddMessageString(alarm);
							found = true;
							break;
						}
					}
				}
				else if (alarm.IndexOf(registry.PDAShort) >= 0)
				{
					foreach (SystemUnit unit in unitCollection.systemUnitArray)
					{
						if (unit.Complete && unit.IsShortName(registry.PDAShort) && unit.IsOldSystem())
						{
							if (alarm.StartsWith(registry.PDAShort)) alarm = alarm.Substring(registry.PDAShort.Length);

							if (alarm.IndexOf(SERVICE_TAG) == -1)
							{
								alarm += " [Service]";
							}


							unit.AddMessageString(alarm);
							found = true;
							break;
						}
					}
				}
				else if (alarm.IndexOf(registry.ELSDShort) >= 0)
				{
					foreach (SystemUnit unit in unitCollection.systemUnitArray)
					{
						if (unit.Complete && unit.IsShortName(registry.ELSDShort) && unit.IsOldSystem())
						{
							if (alarm.StartsWith(registry.ELSDShort)) alarm = alarm.Substring(registry.ELSDShort.Length);

							if (alarm.IndexOf(SERVICE_TAG) == -1)
							{
								alarm += " [Service]";
							}

							unit.AddMessageString(alarm);
							found = true;
							break;
						}
					}
				}

                //Unknown is handled here as an afterthought. Now a listing of errors unattached to a system is appended as an unknown instrument with the tag CDSMessages
				if (found == false)
				{//Log as an unknown

					// Unknown alarms get the tag too, unless they already carry it.
					if (alarm.IndexOf(SERVICE_TAG) == -1)
					{
						alarm += " [Service]";
					}

                    unknownMessageQueue.Add(alarm);
				}
			}
		}

		//INPUT: alarmString = current alarm string, puts the data it uses where appropriate
		//OUTPUT: The "message" - put where warning messages should go, "[SystemName]" - system that is causing the problem, "[ShortName]" - short name of module that is causing the probllm, Serial Number of module - the serial number of the module that is causing the problem, Return bool is whether the string is correctly parsed or not, 
		public static bool ParseMessageString(string alarmString, out string message, out string systemName, out string shortName, out string serialNumber)
		{
			message = "";
			systemName = "";
			shortName = "";
			serialNumber = "";

			if (alarmString.Length <= 0)
			{
				return false;
			}

			String splitter = " ";
			// Splits on single spaces, so a double space gives an empty word that still counts
			// toward the four-word minimum.
			String[] tokens = alarmString.Split(splitter.ToCharArray());

			if (tokens.Length < 4)
			{
				return false;
			}

			int index = 0;
			string serviceMessage = tokens[index++];
			systemName = tokens[index++];
			// Joins words until one ends with ')', so system names may contain spaces. If no word
			// ends with ')', every word is used up and the check below rejects the line.
			while (!systemName.EndsWith(")") && index < tokens.Length)
			{
				systemName = systemName + " ";
				systemName = systemName + tokens[index++];
			}
			// Strips the first and last characters, taken to be the brackets, without checking
			// what they are.
			systemName = systemName.Remove(0, 1);
			systemName = systemName.Remove(systemName.Length - 1, 1);

			// If the system name used up every token, the line is not in the bracketed form.
			if (index >= tokens.Length)
			{
				return false;
			}
			string shortTag = tokens[index++];
			while (!shortTag.EndsWith(")") && index < tokens.Length)
			{
				shortTag = shortTag + " ";
				shortTag = shortTag + tokens[index++];
			}
			// A line with no text after the module tag is not parsed.
			if (index >= tokens.Length)
			{
				return false;
			}
			shortTag = shortTag.Remove(0, 1);
			shortTag = shortTag.Remove(shortTag.Length - 1, 1);
			splitter = "#";
			// Splits on every '#' and uses only the first two parts, so "M1#42#x" gives serial
			// "42".
			String[] shortTokens = shortTag.Split(splitter.ToCharArray());

			if (shortTokens.Length < 2)
			{
				return false;
			}

			shortName = shortTokens[0];
			serialNumber = shortTokens[1];

            // Do not add the service tag again if the message already contains one.
            bool found = false;
            // Searches only the text after the module tag.
            for (int i = index; i < tokens.Length; i++)
            {
                if (tokens[i]== SERVICE_TAG){
                    found=true;
                    break;
                }
            }

            message = serviceMessage;
			// This takes the first text token after the module tag. "[Service]" goes after that
			// first word, so the system name and module tag are not part of the message.
			message = message + " " + tokens[index++];

            if (!found)
            {
                message = message + " " + SERVICE_TAG;
            }

            // Appends the remaining words after the tag, if any.
            for (int i = index; i < tokens.Length; i++)
			{
				message = message + " ";
				message = message + tokens[i];
			}

			return true;
		}
		#endregion

		#region OldFormatFileCreation
		/// <summary>
		/// Fills one Log object with at most one data block per module kind and serializes it to
		/// registry.logFile. Old-system units are preferred: the first loop records which kinds
		/// have one, and the second loop loads every old unit of that kind or, when there is none,
		/// only the first newer unit. When a later unit of the same kind has messages, its error
		/// list replaces the earlier one.
		/// </summary>
		private void CreateBackwardCompatibleLogFile()
		{
			Log log = new Log();

			bool W2200Added = false;
			bool WVHPAdded = false;
			bool V2487Added = false;
			bool PDAAdded = false;
			bool ELSDAdded = false;
			
			foreach (SystemUnit unit in unitCollection.systemUnitArray)
			{
				if (unit.Complete && unit.IsOldSystem())
				{
					if (unit.IsShortName(registry.W2200Short))
					{
						W2200Added = true;
					}
					else if (unit.IsShortName(registry.WVHPShort))
					{
						WVHPAdded = true;
					}
					else if (unit.IsShortName(registry.V2487Short))
					{
						V2487Added = true;
					}
					else if (unit.IsShortName(registry.PDAShort))
					{
						PDAAdded = true;
					}
					else if (unit.IsShortName(registry.ELSDShort))
					{
						ELSDAdded = true;
					}
				}
			}

			foreach (SystemUnit unit in unitCollection.systemUnitArray)
			{
				if (unit.Complete && unit.IsShortName(registry.W2200Short))
				{
                    // E.g. with two newer W2200Short units and no old one, the flag starts false,
                    // so the first unit is loaded and sets it, and the second is skipped.
                    if (unit.IsOldSystem() || (!W2200Added))
                    {
                        W2200Added = true;   
                        CollectData.RetrieveW2200Status2(log, unit.StatusDetailFile.FullName);
                        CollectData.RetrieveW2200Config(log, unit.ConfigFile.FullName);

                        // The sample-manager block also carries every orphan alarm after the
                        // unit's own messages. With 2 unit messages, 1 unknown and 1
                        // new-instrument alarm, the array has 4 slots and the orphans sit at
                        // indexes 2 and 3.
                        int count = unit.MessageStrings.Count + unknownMessageQueue.Count + newInstrMessageQueue.Count;
                        if (count > 0)
                        {
                            log.AcquitySampleManager.ErrorLog.ErrorLogStrings = new string[count];
                        }

                        //Collect old system messages
                        if (unit.MessageStrings.Count > 0)
                        {
                            for (int currElement = 0; currElement < unit.MessageStrings.Count; currElement++)
                            {
                                String currString = (String)unit.MessageStrings[currElement];
                                log.AcquitySampleManager.ErrorLog.ErrorLogStrings[currElement] = currString;
                            }
                        }

                        //Collect unknown messages
                        for (int currElement = 0; currElement < unknownMessageQueue.Count; currElement++)
                        {
                            // The suffix marks messages that did not come from this unit.
                            String currString = ((String)unknownMessageQueue[currElement]) + OTHER_COMPONENT_SUFFIX;

                            log.AcquitySampleManager.ErrorLog.ErrorLogStrings[unit.MessageStrings.Count + currElement] = currString;
                        }

                        //Collect unknown but recognized messages
                        for (int currElement = 0; currElement < newInstrMessageQueue.Count; currElement++)
                        {
                            String currString = ((String)newInstrMessageQueue[currElement]) + OTHER_COMPONENT_SUFFIX;

                            log.AcquitySampleManager.ErrorLog.ErrorLogStrings[unit.MessageStrings.Count+unknownMessageQueue.Count+ currElement] = currString;

                        }

                        // Cleared so the orphans appear in this file only once and the fallback
                        // after the loop doesn't add them again. The new log was already written,
                        // which is why WriteOrphanMessages still saw them.
                        unknownMessageQueue.Clear();
                        newInstrMessageQueue.Clear();
                    }
				}
				else if (unit.Complete && unit.IsShortName(registry.WVHPShort))
				{
					if (unit.IsOldSystem() || (!WVHPAdded))
					{
						WVHPAdded = true;
						CollectData.RetrieveWVHPStatus2(log, unit.StatusDetailFile.FullName);
						CollectData.RetrieveWVHPConfig(log, unit.ConfigFile.FullName);
                        if (unit.MessageStrings.Count > 0)
						{
							log.AcquityPump.ErrorLog.ErrorLogStrings = new string[unit.MessageStrings.Count];
                            for (int currElement = 0; currElement < unit.MessageStrings.Count; currElement++)
							{
								String currString = (String)unit.MessageStrings[currElement];
								log.AcquityPump.ErrorLog.ErrorLogStrings[currElement] = currString;
							}
						}
					}
				}
				else if (unit.Complete && unit.IsShortName(registry.V2487Short))
				{
					if (unit.IsOldSystem() || (!V2487Added))
					{
						V2487Added = true;
						CollectData.RetrieveV2487Status2(log, unit.StatusDetailFile.FullName);
						CollectData.RetrieveV2487Config(log, unit.ConfigFile.FullName);
                        if (unit.MessageStrings.Count > 0)
						{
							log.AcquityTUV.ErrorLog.ErrorLogStrings = new string[unit.MessageStrings.Count];
                            for (int currElement = 0; currElement < unit.MessageStrings.Count; currElement++)
							{
								String currString = (String)unit.MessageStrings[currElement];
								log.AcquityTUV.ErrorLog.ErrorLogStrings[currElement] = currString;
							}
						}
					}
				}
				else if (unit.Complete && unit.IsShortName(registry.PDAShort))
				{
					if (unit.IsOldSystem() || (!PDAAdded))
					{
						PDAAdded = true;
						CollectData.RetrievePDAStatus(log, unit.StatusDetailFile.FullName);
						CollectData.RetrievePDAConfig(log, unit.ConfigFile.FullName);
                        if (unit.MessageStrings.Count > 0)
						{
							log.AcquityPDA.ErrorLog.ErrorLogStrings = new string[unit.MessageStrings.Count];
                            for (int currElement = 0; currElement < unit.MessageStrings.Count; currElement++)
							{
								String currString = (String)unit.MessageStrings[currElement];
								log.AcquityPDA.ErrorLog.ErrorLogStrings[currElement] = currString;
							}
						}
					}
				}
				else if (unit.Complete && unit.IsShortName(registry.ELSDShort))
				{
					if (unit.IsOldSystem() || (!ELSDAdded))
					{
						ELSDAdded = true;
						CollectData.RetrieveELSDStatus(log, unit.StatusDetailFile.FullName);
						CollectData.RetrieveELSDConfig(log, unit.ConfigFile.FullName);
                        if (unit.MessageStrings.Count > 0)
						{
							log.AcquityELSD.ErrorLog.ErrorLogStrings = new string[unit.MessageStrings.Count];
                            for (int currElement = 0; currElement < unit.MessageStrings.Count; currElement++)
							{
								String currString = (String)unit.MessageStrings[currElement];
								log.AcquityELSD.ErrorLog.ErrorLogStrings[currElement] = currString;
							}
						}
					}
				}
			}

            //here we hack on unknown messages to the end of .UUI.html files
            if (log.AcquitySampleManager.ErrorLog.ErrorLogStrings == null && unknownMessageQueue.Count + newInstrMessageQueue.Count > 0)
            {
                // When no sample-manager unit took the orphans, they get the block to themselves,
                // unknown alarms first, then new-instrument ones.
                log.AcquitySampleManager.ErrorLog.ErrorLogStrings = new string[unknownMessageQueue.Count + newInstrMessageQueue.Count];

                //Collect unknown messages
                for (int currElement = 0; currElement < unknownMessageQueue.Count; currElement++)
                {
                    String currString = ((String)unknownMessageQueue[currElement]) + OTHER_COMPONENT_SUFFIX;

                    log.AcquitySampleManager.ErrorLog.ErrorLogStrings[currElement] = currString;
                }

                //Collect unknown but recognized messages
                for (int currElement = 0; currElement < newInstrMessageQueue.Count; currElement++)
                {
                    String currString = ((String)newInstrMessageQueue[currElement]) + OTHER_COMPONENT_SUFFIX;

                    log.AcquitySampleManager.ErrorLog.ErrorLogStrings[unknownMessageQueue.Count + currElement] = currString;

                }

                unknownMessageQueue.Clear();
                newInstrMessageQueue.Clear();
            }
			//Write out Log File as determined by structures above

			try
			{
				// Any exception here is caught, so CreateLogFile still goes on to write the
				// topology file.
				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Log));
				// FileMode.Create replaces any existing file.
				FileStream textOut = new FileStream(registry.logFile, FileMode.Create);

				serializer.Serialize(textOut, log);
				textOut.Close();
			}
			catch (Exception e)
			{
				String errorMsg = e.Message;
			}

		}
		#endregion

		#region New Format File Creation
		/// <summary>
		/// Groups complete, newer units by exact SystemName in first-seen order, then writes each
		/// group as a System element listing each module's type and serial number.
		/// </summary>
		private void CreateSystemTopoFile()
		{
			ArrayList systemList = new ArrayList();

			foreach (SystemUnit unit in unitCollection.systemUnitArray)
			{
				if (unit.Complete && (false == unit.IsOldSystem()))
				{
					bool addedOne = false;
					for (int i = 0; i < systemList.Count && addedOne == false; i++)
					{
						if (unit.SystemName == ((SystemUnitGrouping)systemList[i]).SystemName)
						{
							((SystemUnitGrouping)systemList[i]).Add(unit);
							addedOne = true;
						}
					}

					if (addedOne == false)
					{
						SystemUnitGrouping currSystem = new SystemUnitGrouping(unit.SystemName);
						currSystem.Add(unit);
                        systemList.Add(currSystem);
                    }
				}
			}

            // BEGIN writing to the log file
            StreamWriter textOut = new StreamWriter(registry.systemTopoFile, false);
			XmlTextWriter xmlWriter = new XmlTextWriter(textOut);
			xmlWriter.WriteStartDocument();

			xmlWriter.WriteStartElement(SYSTEMS_TAG);

			//Put in serial numbers and groupings
			SystemUnit currUnit;
			for (int i = 0; i < systemList.Count; i++)
			{
				xmlWriter.WriteStartElement(SYSTEM_TAG);

				SystemUnitGrouping currSystem = (SystemUnitGrouping)systemList[i];
				//SAVE System Name
				xmlWriter.WriteStartElement(SYSTEM_NAME_TAG);
				xmlWriter.WriteString(currSystem.SystemName);
				xmlWriter.WriteEndElement(); //system name tag

				// Get dequeues, so each grouping's units can be written only once.
				while (currSystem.Get(out currUnit))
				{
					xmlWriter.WriteStartElement(MODULE_TAG);

					xmlWriter.WriteStartElement(MODULE_NAME_TAG);
					xmlWriter.WriteString(currUnit.InstrumentType);
					xmlWriter.WriteEndElement(); //module name tag

					xmlWriter.WriteStartElement(SERIAL_NUMBER_TAG);
					xmlWriter.WriteString(currUnit.SerialNumber);
					xmlWriter.WriteEndElement(); //serial number tag

					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteEndElement(); //system tag
			}
			xmlWriter.WriteEndElement(); //systems tag

			xmlWriter.WriteEndDocument();
			xmlWriter.Flush();
			xmlWriter.Close();
		}
		#endregion

		#region Mutex Locking Threads
		/// <summary>
		/// Waits up to 10000 ms. False means the timeout passed; the caller must then skip the work
		/// and not release.
		/// </summary>
		private bool LockMutex(Mutex mutex)
		{
			return mutex.WaitOne(10000, false);
		}

		private void UnLockMutex(Mutex mutex)
		{
			// Must follow a successful LockMutex on the same thread; ReleaseMutex throws when the
			// thread doesn't own the mutex.
			mutex.ReleaseMutex();
		}

		#endregion

        #region Verifier functions

        /// <summary>
        /// The value is the inner text of the matched node's first child. Returns false, leaving
        /// UNKNOWN, when the file is missing or can't be parsed, or when no node matches, since
        /// SelectSingleNode then gives null and the dereference throws into the catch.
        /// </summary>
        public bool ReadConnectionsInsightSerialNumber(out string ciSerialNumber)
        {
			ciSerialNumber = UNKNOWN;

			try
			{
				XmlDocument resultsDoc = new XmlDocument();
				resultsDoc.XmlResolver = null;
				resultsDoc.Load(SITEMAP_XML_PATH);
				XmlNode resultsRoot = resultsDoc.DocumentElement;

				XmlNode tmpNode = resultsRoot.SelectSingleNode(SERIAL_NUMBER_XPATH);

				ciSerialNumber = tmpNode.FirstChild.InnerText;
			}
			catch
			{
                return false;
			}
			return true;
		} // End ReadConnectionsInsightSerialNumber()

		/// <summary>
		/// Creates the main folder and then the old logs folder when missing, and the new folder
		/// too when checkNew is true. Returns false if any of them still doesn't exist after
		/// Create. A new DirectoryInfo is built after each Create because an existing instance
		/// keeps its earlier Exists result.
		/// </summary>
		public bool DoesLogFolderExist(bool checkNew)
		{
            DirectoryInfo folderInfo = new DirectoryInfo(CONNECTIONS_INSIGHT_LOG_FOLDER_MAIN);
            if (!folderInfo.Exists)
            {
                folderInfo.Create();
                folderInfo = new DirectoryInfo(CONNECTIONS_INSIGHT_LOG_FOLDER_MAIN);
                if (!folderInfo.Exists)
                {
                    //Logging directory not found on system
                    return false;
                }
            }

            folderInfo = new DirectoryInfo(CONNECTIONS_INSIGHT_LOG_FOLDER_OLD);
            if (!folderInfo.Exists)
            {
                folderInfo.Create();
                folderInfo = new DirectoryInfo(CONNECTIONS_INSIGHT_LOG_FOLDER_OLD);
                if (!folderInfo.Exists)
                {
                    //Logging directory not found on system
                    return false;
                }
            }

            folderInfo = new DirectoryInfo(CONNECTIONS_INSIGHT_LOG_FOLDER_NEW);

            if (checkNew && (!folderInfo.Exists))
            {
                folderInfo.Create();
                folderInfo = new DirectoryInfo(CONNECTIONS_INSIGHT_LOG_FOLDER_NEW);
                if (!folderInfo.Exists)
                {
                    //Logging directory not found on system
                    return false;
                }
            }
            return true;
		}

		/// <summary>
		/// For each pair of complete units with the same type and serial number but different
		/// system names, the one whose status-detail file was written less recently has
		/// statusDetailFile set to null. On equal times the outer unit loses, and its inner scan
		/// stops.
		/// </summary>
		public void RemoveDuplicateInstruments() {
			foreach(SystemUnit unit in unitCollection.systemUnitArray) {
				if (unit.Complete) {
					foreach(SystemUnit unitInner in unitCollection.systemUnitArray) {
						if (unitInner.Complete &&
						  unit.InstrumentType == unitInner.InstrumentType &&
						  unit.SerialNumber == unitInner.SerialNumber &&
						  unit.SystemName != unitInner.SystemName) {
							if (unit.StatusDetailFile.LastWriteTime > unitInner.StatusDetailFile.LastWriteTime) {
							   unitInner.statusDetailFile = null;
							}
							else {
							   unit.statusDetailFile = null;
							   break;
						   }
						}
				   }
			   }
		   }
		}

        #endregion

        /// <summary>
        /// After this, LockMutex would throw on the closed handles, so call it only when no more
        /// passes will run.
        /// </summary>
        public void CloseMutexes()
        {
            alarmFileMutex.Close();
            configStatusMutex.Close();
        }
    }



    /// <summary>
    /// Root object for XmlSerializer. The constructor creates every block so
    /// CreateBackwardCompatibleLogFile can fill any of them without null checks; a block no unit
    /// filled is serialized as constructed.
    /// </summary>
    public class Log
	{
		public Log()
		{
			AcquitySampleManager = new W2200Data();
			AcquityTUV = new W2487Data();
			AcquityPump = new WVHPData();
			AcquityPDA = new PDAData();
            AcquityELSD = new ELSDData();
            EmpowerMessageBoard = new EmpowerMessageBoardData();
        }

		//Information Data Objects
		public W2200Data AcquitySampleManager;
		public W2487Data AcquityTUV;
		public WVHPData AcquityPump;
		public PDAData AcquityPDA;
		public ELSDData AcquityELSD;
        public EmpowerMessageBoardData EmpowerMessageBoard;
    }
    #region system unit grouping
    //This class objectifies the notion of a group of system units that belong to one single instance of a system as represented by the Acquity Instrument Database
	internal class SystemUnitGrouping
	{
		/// <summary>
		/// First-in, first-out holder for the units of one system name: Get returns units in the
		/// order Add received them.
		/// </summary>
		public SystemUnitGrouping(string systemName)
		{
			this.systemName = systemName;
		}

		public string SystemName
		{
			get { return systemName; }
		}

		public void Add( SystemUnit unit)
		{
			systemUnits.Enqueue(unit);
		}

		public bool Get( out SystemUnit unit)
		{
			bool got = false;
			// A placeholder with empty fields is handed out when the queue is empty, so the out
			// value is never null; callers must check the return value instead.
			unit = new SystemUnit("", "", "", "");

			if (systemUnits.Count > 0)
			{
				unit = (SystemUnit)systemUnits.Dequeue();
				got = true;
			}

			return got;
		}

		private string systemName;
		private Queue systemUnits = new Queue();
	}
    #endregion
}
