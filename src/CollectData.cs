/*
 * Reads Acquity module status and configuration snapshot XML files into the matching module
 * sections of a Log object. Each Retrieve method loads its file through ObtainXMLRootNode, then
 * copies named child elements of the root into Log fields, converting numbers with Convert. Status
 * readers swallow every error, so an unreadable file leaves the Log values as they were. Config
 * readers instead write Unknown to the serial, firmware and software version fields when the file
 * cannot be loaded. Inside a reader, fields assigned before a failing element keep their new
 * values and the fields after it are skipped.
 */
namespace AcquityLog
{
	using System;
	using System.Xml;
	using System.Globalization;
	using System.IO;

	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	//		FILE NAME:	CollectData.cs
	//
	//		FILE TYPE:	C# Source File
	//
	//		PURPOSE:	Defines a class that handles collecting data
	//
	///////////////////////////////////////////////////////////////////////////////////////////////
	public class CollectData
	{
		/// <summary>
		/// Written into the Common version fields when a config file cannot be read or parsed.
		/// </summary>
		private const string UNKNOWN = "Unknown";

		// **********************************************************
		// USED METHODS SECTION:
		// **********************************************************

		public static void RetrieveW2200Status2( Log log, string statusFile )
		{
			try
			{
				bool ok = false;
				XmlNode resultsRootNode;
				ok = ObtainXMLRootNode( statusFile, out resultsRootNode );
				if ( ok )
				{
					try
					{
						// Assignments run in order and stop at the first failure. A missing
						// element makes the indexer return null, so reading InnerText throws. For
						// example, a file without RunCounterThreshold still updates InjectionCount
						// but leaves loop size, column and syringe values untouched.
						log.AcquitySampleManager.Properties.InjectionCount = System.Convert.ToInt32( resultsRootNode[ "RunCounter" ].InnerText );
						log.AcquitySampleManager.Properties.InjectionCountThresh = System.Convert.ToInt32( resultsRootNode[ "RunCounterThreshold" ].InnerText );
                        // Floats are parsed with the invariant culture, so "1.5" reads as 1.5
                        // whatever the machine's decimal separator is. "1,5" would throw here and
                        // end the remaining assignments.
                        log.AcquitySampleManager.Properties.ConfiguredLoopSize = System.Convert.ToSingle(resultsRootNode[ "LoopSizeUl" ].InnerText, NumberFormatInfo.InvariantInfo);
                        log.AcquitySampleManager.Properties.ColumnSerialNumber = resultsRootNode[ "SmartColumnSerialNumber" ].InnerText;
                        log.AcquitySampleManager.Properties.ColumnInjectionCount = System.Convert.ToInt32( resultsRootNode[ "ColumnInjCount" ].InnerText );
                        log.AcquitySampleManager.Properties.ColumnInjectionCountThreshold = System.Convert.ToInt32( resultsRootNode[ "ColumnInjCountThreshold" ].InnerText );
						// LoopSizeUl is read twice: once as a float for Properties above, and here
						// as raw text for Configuration, which keeps the file's exact string.
						log.AcquitySampleManager.Configuration.SyringeSize = resultsRootNode[ "SampleSyrSizeUl" ].InnerText;
						log.AcquitySampleManager.Configuration.LoopSize = resultsRootNode[ "LoopSizeUl" ].InnerText;
					}
					catch( Exception ) { }
				}
			}
			catch( Exception ) { }
		}

		public static void RetrieveWVHPStatus2( Log log, string statusFile )
		{
			try
			{
				bool ok = false;
				XmlNode resultsRootNode;
				ok = ObtainXMLRootNode( statusFile, out resultsRootNode );
				if ( ok )
				{
					try
					{
						// No element is read for the prime count, so it is fixed at -1 whenever
						// the file parses. It is set before the volume fields, so it is set even
						// if they fail.
						log.AcquityPump.Properties.NumberOfPrimes = -1;
                        log.AcquityPump.Properties.VolumeDelivered = System.Convert.ToSingle(resultsRootNode["LitersPumped" ].InnerText , NumberFormatInfo.InvariantInfo);
                        log.AcquityPump.Properties.VolumeThreshold = System.Convert.ToSingle(resultsRootNode["LitersPumpedThreshold" ].InnerText, NumberFormatInfo.InvariantInfo);
					}
					catch( Exception ) { }
				}
			}
			catch( Exception ) { }
		}

		public static void RetrieveV2487Status2( Log log, string statusFile )
		{
			try
			{
				bool ok = false;
				XmlNode resultsRootNode;
				ok = ObtainXMLRootNode( statusFile, out resultsRootNode );
				if ( ok )
				{
					try
					{
                        // The TUV and PDA readers read the same four elements: lamp hours,
                        // threshold, total ignitions and good ignitions.
                        log.AcquityTUV.Properties.LampHours = System.Convert.ToSingle(resultsRootNode[ "LampHours" ].InnerText, NumberFormatInfo.InvariantInfo);
                        log.AcquityTUV.Properties.LampHourThreshold = System.Convert.ToSingle(resultsRootNode[ "LampHoursThreshold" ].InnerText, NumberFormatInfo.InvariantInfo);
						log.AcquityTUV.Properties.LampIgnitions = System.Convert.ToInt32( resultsRootNode[ "LampTotalIgnitions" ].InnerText );
						log.AcquityTUV.Properties.LampIgnitionsGood = System.Convert.ToInt32( resultsRootNode[ "LampGoodIgnitions" ].InnerText );
					}
					catch( Exception ) { }
				}
			}
			catch( Exception ) { }
		}

		public static void RetrievePDAStatus(Log log, string statusFile)
		{
			try
			{
				bool ok = false;
				XmlNode resultsRootNode;
				ok = ObtainXMLRootNode(statusFile, out resultsRootNode);
				if (ok)
				{
					try
					{
						log.AcquityPDA.Properties.LampHours = System.Convert.ToSingle(resultsRootNode[ "LampHours" ].InnerText, NumberFormatInfo.InvariantInfo);
						log.AcquityPDA.Properties.LampHourThreshold = System.Convert.ToSingle(resultsRootNode[ "LampHoursThreshold" ].InnerText, NumberFormatInfo.InvariantInfo);
						log.AcquityPDA.Properties.LampIgnitions = System.Convert.ToInt32(resultsRootNode[ "LampTotalIgnitions" ].InnerText);
						log.AcquityPDA.Properties.LampIgnitionsGood = System.Convert.ToInt32(resultsRootNode[ "LampGoodIgnitions" ].InnerText);
					}
					catch( Exception ) { }
				}
			}
			catch( Exception ) { }
		}

		public static void RetrieveELSDStatus(Log log, string statusFile)
		{
			try
			{
				bool ok = false;
				XmlNode resultsRootNode;
				ok = ObtainXMLRootNode(statusFile, out resultsRootNode);
				if (ok)
				{
					try
					{
                        log.AcquityELSD.Properties.LampHours = System.Convert.ToSingle(resultsRootNode[ "LampHours" ].InnerText, NumberFormatInfo.InvariantInfo);
                        log.AcquityELSD.Properties.LampHourThreshold = System.Convert.ToSingle(resultsRootNode[ "LampHoursThreshold" ].InnerText, NumberFormatInfo.InvariantInfo);
						// The ELSD file has a single LampIgnitionCount element rather than a total
						// and good split. If it is missing, the field keeps its -1 default.
						log.AcquityELSD.Properties.LampIgnitionCount = System.Convert.ToInt32(resultsRootNode[ "LampIgnitionCount" ].InnerText);
					}
					catch( Exception ) { }
				}
			}
			catch( Exception ) { }
		}

        /// <summary>
        ///     New method - send new config file in, return populated "Log" class
        /// </summary>
        /// <param name="log"></param>
        /// <param name="configFile"></param>
		public static void RetrieveW2200Config(Log log, string configFile) 
		{
			// There are two failure outcomes. If the file cannot be loaded, all three fields
			// become Unknown. If it loads but an element is missing, the fields before that
			// element are set and the rest keep their earlier values rather than Unknown.
			// IcsVersion is stored as SoftwareVersion.
			bool ok = false;   // keeping this method's structure - WARNING - if we go down one path then everything is Unknown!
			XmlNode resultsRootNode;
			ok = ObtainXMLRootNode(configFile, out resultsRootNode);
			if (ok)
			{
				try
				{
					log.AcquitySampleManager.Common.SerialNumber = resultsRootNode[ "SerialNumber" ].InnerText;
					log.AcquitySampleManager.Common.FirmwareVersion = resultsRootNode[ "FirmwareVersion" ].InnerText;
					log.AcquitySampleManager.Common.SoftwareVersion = resultsRootNode["IcsVersion" ].InnerText;
				}
				catch( Exception ) { }
			} 
			else
			{
				log.AcquitySampleManager.Common.SerialNumber = UNKNOWN;
				log.AcquitySampleManager.Common.FirmwareVersion = UNKNOWN;
				log.AcquitySampleManager.Common.SoftwareVersion = UNKNOWN;
			}
		}

		/// <summary>
		/// Same pattern as the sample manager config reader, but it fills the pump section.
		/// </summary>
		public static void RetrieveWVHPConfig(Log log, string configFile) 
		{
			bool ok = false;   // keeping this method's structure - WARNING - if we go down one path then everything is Unknown!
			XmlNode resultsRootNode;
			ok = ObtainXMLRootNode(configFile, out resultsRootNode);
			if (ok)
			{
				try
				{
					log.AcquityPump.Common.SerialNumber = resultsRootNode[ "SerialNumber" ].InnerText;
					log.AcquityPump.Common.FirmwareVersion = resultsRootNode[ "FirmwareVersion" ].InnerText;
					log.AcquityPump.Common.SoftwareVersion = resultsRootNode["IcsVersion" ].InnerText;
				}
				catch( Exception ) { }
			} 
			else
			{
				log.AcquityPump.Common.SerialNumber = UNKNOWN;
				log.AcquityPump.Common.FirmwareVersion = UNKNOWN;
				log.AcquityPump.Common.SoftwareVersion = UNKNOWN;
			}
		}

		/// <summary>
		/// Same pattern, filling the TUV section from its config snapshot.
		/// </summary>
		public static void RetrieveV2487Config(Log log, string configFile) 
		{
			bool ok = false;   // keeping this method's structure - WARNING - if we go down one path then everything is Unknown!
			XmlNode resultsRootNode;
			ok = ObtainXMLRootNode(configFile, out resultsRootNode);
			if (ok)
			{
				try
				{
					log.AcquityTUV.Common.SerialNumber = resultsRootNode[ "SerialNumber" ].InnerText;
					log.AcquityTUV.Common.FirmwareVersion = resultsRootNode[ "FirmwareVersion" ].InnerText;
					log.AcquityTUV.Common.SoftwareVersion = resultsRootNode["IcsVersion" ].InnerText;
				}
				catch( Exception ) { }
			} 
			else
			{
				log.AcquityTUV.Common.SerialNumber = UNKNOWN;
				log.AcquityTUV.Common.FirmwareVersion = UNKNOWN;
				log.AcquityTUV.Common.SoftwareVersion = UNKNOWN;
			}
		}

		/// <summary>
		/// Same pattern, filling the PDA section.
		/// </summary>
		public static void RetrievePDAConfig(Log log, string configFile) 
		{
			bool ok = false;   // keeping this method's structure - WARNING - if we go down one path then everything is Unknown!
			XmlNode resultsRootNode;
			ok = ObtainXMLRootNode(configFile, out resultsRootNode);
			if (ok)
			{
				try
				{
					log.AcquityPDA.Common.SerialNumber = resultsRootNode[ "SerialNumber" ].InnerText;
					log.AcquityPDA.Common.FirmwareVersion = resultsRootNode[ "FirmwareVersion" ].InnerText;
					log.AcquityPDA.Common.SoftwareVersion = resultsRootNode["IcsVersion" ].InnerText;
				}
				catch( Exception ) { }
			} 
			else
			{
				log.AcquityPDA.Common.SerialNumber = UNKNOWN;
				log.AcquityPDA.Common.FirmwareVersion = UNKNOWN;
				log.AcquityPDA.Common.SoftwareVersion = UNKNOWN;
			}
		}

		/// <summary>
		/// Same pattern, filling the ELSD section.
		/// </summary>
		public static void RetrieveELSDConfig(Log log, string configFile) 
		{
			bool ok = false;   // keeping this method's structure - WARNING - if we go down one path then everything is Unknown!
			XmlNode resultsRootNode;
			ok = ObtainXMLRootNode(configFile, out resultsRootNode);
			if (ok)
			{
				try
				{
					log.AcquityELSD.Common.SerialNumber = resultsRootNode[ "SerialNumber" ].InnerText;
					log.AcquityELSD.Common.FirmwareVersion = resultsRootNode[ "FirmwareVersion" ].InnerText;
					log.AcquityELSD.Common.SoftwareVersion = resultsRootNode["IcsVersion" ].InnerText;
				}
				catch( Exception ) { }
			} 
			else
			{
				log.AcquityELSD.Common.SerialNumber = UNKNOWN;
				log.AcquityELSD.Common.FirmwareVersion = UNKNOWN;
				log.AcquityELSD.Common.SoftwareVersion = UNKNOWN;
			}
		}

		/// <summary>
		/// Returns true only when the file reads as non-empty text and parses as XML, with
		/// resultsRoot set to the document element. Otherwise it returns false and resultsRoot
		/// stays null. Callers rely on that null, because they only index the node after a true
		/// result.
		/// </summary>
		public static bool ObtainXMLRootNode( string configFile, out XmlNode resultsRoot )
		{
			resultsRoot = null;
			try
			{
				string xmlText = "";
				// The whole file is read into a string before parsing, so a missing or locked file
				// is caught here and reported as false.
				StreamReader reader = File.OpenText( configFile );
				xmlText = reader.ReadToEnd();
				reader.Close();
				// An empty file is rejected without parsing, since LoadXml would throw on it
				// anyway.
				if ( xmlText != null && xmlText != "" )
				{
					XmlDocument doc = new XmlDocument();
					// Clearing the resolver stops the parser from fetching external DTDs or
					// entities referenced by the snapshot file.
					doc.XmlResolver = null;
					doc.LoadXml( xmlText );
					resultsRoot = doc.DocumentElement;
				}
				else
				{
					return false;
				}
			}
			catch( Exception )
			{
				return false;
			}
			return true;
		}

        // debug help is handled by this method
        private static void WriteDebugInfo(string help, bool write) 
		{
			// Each call opens the file in append mode, writes one line and closes it, so every
			// message is on disk before returning. Nothing is written when write is false.
			if ( write )
			{ 
				StreamWriter fileStream = new StreamWriter( @"c:\AcquityLogDebug.txt", true );
				fileStream.WriteLine( help );
				fileStream.Flush();
				fileStream.Close();
			}		
		}
	}
}
