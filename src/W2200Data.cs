namespace AcquityLog
{
    /// <summary>
    /// The Class W2200Data.
    /// </summary>
    public class W2200Data
    {
        /// <summary>
        /// The Common
        /// </summary>
        public CommonData Common;
        /// <summary>
        /// The Configuration
        /// </summary>
        public W2200Configuration Configuration;
        /// <summary>
        /// The Properties
        /// </summary>
        public W2200Properties Properties;
        /// <summary>
        /// The Error Log
        /// </summary>
        public ErrorLogData ErrorLog;
        /// <summary>
        /// The Diagnostic Log
        /// </summary>
        public DiagnosticLogData DiagnosticLog;

        /// <summary>
        /// Initializes a new instance of the <see cref="W2200Data"/> class.
        /// </summary>
        public W2200Data()
        {
            // Every part is created here, so none of the fields is null after construction.
            Common = new CommonData();
            Configuration = new W2200Configuration();
            Properties = new W2200Properties();
            DiagnosticLog = new DiagnosticLogData();
            ErrorLog = new ErrorLogData();
            // This must follow the creation of Common.
            Common.ModuleName = "Fabrikam AcquitySM";
        }
    }

    /// <summary>
    /// The Class W2200Configuration.
    /// </summary>
    public class W2200Configuration
    {
        /// <summary>
        /// SyringeSize and LoopSize stay null until they are assigned. Unlike W2200Properties, this
        /// class gives its fields no defaults. In W2200Properties the counts start at -1 and the
        /// column serial number starts at "Unknown".
        /// </summary>
        private const string SYRINGESIZELABEL = "Syringe Size"; // Not used.
        private const string LOOPSIZELABEL = "Loop Size"; // Not used.

        /// <summary>
        /// The Syringe Size
        /// </summary>
        public string SyringeSize;
        /// <summary>
        /// The Loop Size
        /// </summary>
        public string LoopSize;
    }

    /// <summary>
    /// The Class W2200Properties.
    /// </summary>
    public class W2200Properties
    {
        /// <summary>
        /// The Injection Count
        /// </summary>
        public int InjectionCount = -1;
        /// <summary>
        /// The Injection Count Thresh
        /// </summary>
        public int InjectionCountThresh = -1;
        /// <summary>
        /// The Configured Loop Size
        /// </summary>
        public float ConfiguredLoopSize = -1;
        /// <summary>
        /// The Column Injection Count
        /// </summary>
        public int ColumnInjectionCount = -1;
        /// <summary>
        /// The Column Injection Count Threshold
        /// </summary>
        public int ColumnInjectionCountThreshold = -1;
        /// <summary>
        /// The Column Serial Number
        /// </summary>
        public string ColumnSerialNumber = "Unknown";
    }
}
