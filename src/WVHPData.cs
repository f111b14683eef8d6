namespace AcquityLog
{
    /// <summary>
    /// The Class WVHPData.
    /// </summary>
    public class WVHPData
    {
        /// <summary>
        /// The Common
        /// </summary>
        public CommonData Common;
        /// <summary>
        /// The Configuration
        /// </summary>
        public WVHPConfiguration Configuration;
        /// <summary>
        /// The Properties
        /// </summary>
        public WVHPProperties Properties;
        /// <summary>
        /// The Diagnostic Log
        /// </summary>
        public DiagnosticLogData DiagnosticLog;
        /// <summary>
        /// The Error Log
        /// </summary>
        public ErrorLogData ErrorLog;

        /// <summary>
        /// Initializes a new instance of the <see cref="WVHPData"/> class.
        /// </summary>
        public WVHPData()
        {
            // Every part is created here, so none of the fields is null after construction.
            // WVHPProperties fields start at zero rather than -1, so an unassigned value looks the
            // same as a real zero.
            Common = new CommonData();
            Configuration = new WVHPConfiguration();
            Properties = new WVHPProperties();
            DiagnosticLog = new DiagnosticLogData();
            ErrorLog = new ErrorLogData();
            // This must follow the creation of Common.
            Common.ModuleName = "Fabrikam AcquityBSM";
        }

        /// <summary>
        /// The Class WVHPConfiguration.
        /// </summary>
        public class WVHPConfiguration
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="WVHPConfiguration"/> class.
            /// </summary>
            public WVHPConfiguration() { }
        }

        /// <summary>
        /// The Class WVHPProperties.
        /// </summary>
        public class WVHPProperties
        {
            /// <summary>
            /// The Volume Delivered
            /// </summary>
            public float VolumeDelivered;
            /// <summary>
            /// The Volume Threshold
            /// </summary>
            public float VolumeThreshold;
            /// <summary>
            /// The Number Of Primes
            /// </summary>
            public int NumberOfPrimes;
        }
    }
}
