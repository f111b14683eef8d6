namespace AcquityLog
{
	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	//		FILE NAME:	ELSDData.cs
	//
	//		FILE TYPE:	C# Source File
	//
	//		PURPOSE:	Defines a class that handle ELSD Data
	//
	///////////////////////////////////////////////////////////////////////////////////////////////
	public class ELSDData
	{
		public ELSDData()
		{
			this.Common        = new CommonData();
			this.Configuration = new ELSDConfiguration();
			this.Properties    = new ELSDProperties();
			this.DiagnosticLog = new DiagnosticLogData();
			this.ErrorLog      = new ErrorLogData();
			// The module name is set only here, as CollectData never reads it from a snapshot.
			Common.ModuleName = "Contoso AcquityELSD";
		}

		// public properties for bean access
		public CommonData           Common;
		public ELSDConfiguration    Configuration;
		public ELSDProperties       Properties;
		public DiagnosticLogData    DiagnosticLog;
		public ErrorLogData         ErrorLog;

		public class ELSDConfiguration { }

		public class ELSDProperties
		{
			/// <summary>
			/// -1 marks a counter that no status snapshot has filled in yet.
			/// </summary>
			public float LampHours     = -1;
			public float LampHourThreshold = -1;
			public int LampIgnitionCount = -1;
		}
	}
}
