namespace AcquityLog
{
    /// <summary>
    /// The Class W2487Data.
    /// </summary>
    public class W2487Data
    {
        /// <summary>
        /// The Common
        /// </summary>
        public CommonData Common;
        /// <summary>
        /// The Configuration
        /// </summary>
        public W2487Configuration Configuration;
        /// <summary>
        /// The Properties
        /// </summary>
        public W2487Properties Properties;
        /// <summary>
        /// The Diagnostic Log
        /// </summary>
        public DiagnosticLogData DiagnosticLog;
        /// <summary>
        /// The Error Log
        /// </summary>
        public ErrorLogData ErrorLog;

        /// <summary>
        /// Initializes a new instance of the <see cref="W2487Data"/> class.
        /// </summary>
        public W2487Data()
        {
            // Every part is created here, so none of the fields is null after construction.
            // W2487Properties starts each lamp value at -1, so an unassigned field cannot be
            // mistaken for zero.
            Common = new CommonData();
            Configuration = new W2487Configuration();
            Properties = new W2487Properties();
            DiagnosticLog = new DiagnosticLogData();
            ErrorLog = new ErrorLogData();
            // This must follow the creation of Common.
            Common.ModuleName = "Fabrikam AcquityTUV";
        }

        /// <summary>
        /// The Class W2487Configuration.
        /// </summary>
        public class W2487Configuration
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="W2487Configuration"/> class.
            /// </summary>
            public W2487Configuration() { }
        }
        /// <summary>
        /// The Class W2487Properties.
        /// </summary>
        public class W2487Properties
        {
            /// <summary>
            /// The Lamp Hours
            /// </summary>
            public float LampHours = -1;
            /// <summary>
            /// The Lamp Hour Threshold
            /// </summary>
            public float LampHourThreshold = -1;
            /// <summary>
            /// The Lamp Ignitions
            /// </summary>
            public int LampIgnitions = -1;
            /// <summary>
            /// The Lamp Ignitions Good
            /// </summary>
            public int LampIgnitionsGood = -1;

            /// <summary>
            /// Initializes a new instance of the <see cref="W2487Properties"/> class.
            /// </summary>
            public W2487Properties() { }
        }
    }
}
