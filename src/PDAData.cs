namespace AcquityLog
{
    /// <summary>
    /// The Class PDAData.
    /// </summary>
    public class PDAData
    {
        /// <summary>
        /// The Common
        /// </summary>
        public CommonData Common;

        /// <summary>
        /// The Configuration
        /// </summary>
        public PDAConfiguration Configuration;

        /// <summary>
        /// The Properties
        /// </summary>
        public PDAProperties Properties;

        /// <summary>
        /// The Diagnostic Log
        /// </summary>
        public DiagnosticLogData DiagnosticLog;

        /// <summary>
        /// The Error Log
        /// </summary>
        public ErrorLogData ErrorLog;

        /// <summary>
        /// Initializes a new instance of the <see cref="PDAData"/> class.
        /// </summary>
        public PDAData()
        {
            // Every part is created here, so none of the fields is null after construction.
            Common = new CommonData();
            Configuration = new PDAConfiguration();
            Properties = new PDAProperties();
            DiagnosticLog = new DiagnosticLogData();
            ErrorLog = new ErrorLogData();
            // This must follow the creation of Common. Each module record sets its own ModuleName
            // this way. The -1 values in PDAProperties mark fields that nothing has assigned yet,
            // and they cannot be mistaken for a real count of zero.
            Common.ModuleName = "Fabrikam AcquityPDA";
        }

        /// <summary>
        /// The Class PDAConfiguration.
        /// </summary>
        public class PDAConfiguration
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PDAConfiguration"/> class.
            /// </summary>
            public PDAConfiguration() { }
        }

        /// <summary>
        /// The Class PDAProperties.
        /// </summary>
        public class PDAProperties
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
            /// Initializes a new instance of the <see cref="PDAProperties"/> class.
            /// </summary>
            public PDAProperties() { }
        }
    }
}
