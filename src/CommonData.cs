namespace AcquityLog
{
	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	//		FILE NAME:	CommonData.cs
	//
	//		FILE TYPE:	C# Source File
	//
	//		PURPOSE:	Defines a class that handle DCA Common Data
	//
	///////////////////////////////////////////////////////////////////////////////////////////////
	public class CommonData 
	{
		// constant keys
		private const string	MODULENAME					= "Module Name";
		/// <summary>
		/// These key names are not referenced in this class.
		/// </summary>
		private const string	SERIALNUM					= "Serial Number";
		private const string	FIRMWAREVER					= "Firmware Version";
		private const string	SOFTWAREVER					= "Software Version";

		// public instance variables used for bean access
		public string	ModuleName			= null;
		/// <summary>
		/// Null until a config snapshot is read; CollectData sets them to Unknown when the file
		/// cannot be loaded.
		/// </summary>
		public string	SerialNumber		= null;
		public string	FirmwareVersion		= null;
		public string	SoftwareVersion		= null;

	}
}
