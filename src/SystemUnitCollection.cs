using System.IO;
using System.Collections;

namespace AcquityLog
{
    /// <summary>
    /// Holds a collection of system units created by reading files in the target
    /// directory. Used to indetify instruments that have tricked ICS into
    /// thinking they are the same instrument with the same serial number.
    /// </summary>
    public class SystemUnitCollection
    {
         public ArrayList systemUnitArray = new ArrayList();

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemUnitCollection"/> class.
        /// </summary>
        public SystemUnitCollection()
        {
        }

        /// <summary>
        /// Adds the unit file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="dirName">Name of the dir.</param>
        public void AddUnitFile(FileInfo file, string dirName)
        {
            bool match = false;
            // The file goes to the first existing unit that accepts it, and no other unit sees it.
            for (int i = 0; i < systemUnitArray.Count && !match; i++)
                if (((SystemUnit)systemUnitArray[i]).AddFile(file))
                    match = true;

            if (!match)
            {
                string sysName, instrType, serialNumber;
                // FileInfo created from short file name.
                if (SystemUnit.ParseFileName(file.Name, out sysName,
                    out instrType, out serialNumber))
                {
                    // A file whose serial number parses to "00000001" is dropped and never starts
                    // a unit.
                    if (serialNumber == "00000001")
                        return;
                    // The directory name is stored as the unit's short name. All three-piece files
                    // of one type share a unit, since their system name and serial number are both
                    // the flag.
                    SystemUnit systemUnitObj = new SystemUnit(sysName, instrType,
                        dirName, serialNumber);
                    if (systemUnitObj.AddFile(file))
                        systemUnitArray.Add(systemUnitObj);
                }
            }
        }

        /// <summary>
        /// Returns the contents of the collection as a string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string unitsString = "";
            int completeUnits = 0;

            foreach (SystemUnit unit in systemUnitArray)
            {
                // Incomplete units are left out of both the count and the listing.
                if (unit.Complete)
                {
                    completeUnits++;
                    unitsString += unit.ToString() + "\n";
                }
            }
            string opString = "SystemUnitCollection: Total Complete Units:\t" +
                completeUnits.ToString() + "\n";
            opString += unitsString;

            return opString;
        }
    }
}
