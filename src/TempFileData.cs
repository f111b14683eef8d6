using System;

namespace AcquityLog
{
    /// <summary>
    /// Summary description for TempFileData.
    /// </summary>
    public class TempFileData
    {
        private String fileName;
        private String shortName;

        /// <summary>
        /// Initializes a new instance of the <see cref="TempFileData"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="shortName">Short name of the file.</param>
        public TempFileData(String fileName, String shortName)
        {
            // Both names are stored as given. Neither is checked against or derived from the
            // other, so they can disagree.
            this.fileName = fileName;
            this.shortName = shortName;
        }

        /// <summary>
        /// Gets the name of the short file.
        /// </summary>
        /// <value>The name of the short file.</value>
        public String ShortName {get { return shortName; } }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public String FileName { get { return fileName; } }
    }
}
