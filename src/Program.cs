namespace AcquityLog
{
    /// <summary>
    /// One start is one collection pass.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            AcquityLogRegistry registry = new AcquityLogRegistry();
            GenericLogFile logFile = new GenericLogFile(registry);
            logFile.CreateLogFile(true);
            logFile.CloseMutexes();
        }
    }
}
