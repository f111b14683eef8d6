namespace AcquityLog
{
	using System;
	using System.IO;
	using System.Threading;
	using System.Collections;

	///////////////////////////////////////////////////////////////////////////////////////////////
	//
	//		FILE NAME:	AcquityModuleFiles.cs
	//
	//		FILE TYPE:	C# Source File
	//
	//		PURPOSE:	Defines a class that handles reading Acquity module files
	//
	///////////////////////////////////////////////////////////////////////////////////////////////
	public class AcquityModuleFiles
	{
		/// <summary>
		/// Root folder scanned for one subfolder per unit; the temporary folder is also created
		/// beneath it.
		/// </summary>
		private DirectoryInfo		htmlDir;
		/// <summary>
		/// Holds TempFileData entries from a copy pass until
		/// GetEachConfigAndStatusDetailFromTempLocation drains them.
		/// </summary>
		private Queue               tempFiles = new Queue();

		private const string		TEMPACQUITYCONNECTIONSINSIGHTDIRECTORY = "ConnectionsInsightTempDir";


		/// <summary>
		/// Creates the HTML root when missing, so later directory scans do not throw on a fresh
		/// machine.
		/// </summary>
		public AcquityModuleFiles( string htmlDirStr )
		{
			System.Console.WriteLine( htmlDirStr );
			this.htmlDir = new DirectoryInfo( htmlDirStr );

			if ( !htmlDir.Exists )
			{
				htmlDir.Create();
			}

		}

        /// <summary>
        /// Empties the queue, so calling it twice without a new copy pass adds nothing the second
        /// time.
        /// </summary>
        public void GetEachConfigAndStatusDetailFromTempLocation( SystemUnitCollection collection )
        {
            while ( tempFiles.Count > 0 )
            {
                TempFileData fileData = (TempFileData)tempFiles.Dequeue();
                FileInfo fileInfo = new FileInfo( fileData.FileName );
                collection.AddUnitFile( fileInfo, fileData.ShortName );
            }
        }

        /// <summary>
        /// Copies every valid config and status file from each unit folder into the temporary
        /// folder. The temporary folder is rebuilt first, so files from an earlier pass are gone.
        /// </summary>
        public void CopyStatusDetailAndConfigFilesToTempDir( Mutex configStatusMutex, bool firstCall )
        {
            string tempDirFile = null;

            // clean the temp dir just to be sure
            CreateTempDir();

            DirectoryInfo[] dirs = htmlDir.GetDirectories();
            foreach ( DirectoryInfo htmlUnitDir in dirs ) // now goes to every directory, not previous assumption
            {
                //don't copy back the temp dir
                if ( htmlUnitDir.Name != TEMPACQUITYCONNECTIONSINSIGHTDIRECTORY )
                {
                    FileInfo[] unitFiles = htmlUnitDir.GetFiles();

                    foreach ( FileInfo fileInfo in unitFiles )
                    {
                        if ( SystemUnit.IsValidConfigOrStatusDetailFile( fileInfo.Name ) )
                        {
                            // Files from all units land in one flat folder, so two units with the
                            // same file name overwrite each other and both entries point at the
                            // last copy.
                            tempDirFile = Path.Combine( this.htmlDir.FullName, TEMPACQUITYCONNECTIONSINSIGHTDIRECTORY, fileInfo.Name );

                            // The mutex guards each copy against concurrent writers; after a 10 s
                            // timeout the file is skipped and left in place for a later pass.
                            if ( configStatusMutex.WaitOne( 10000, false ) )
                            {
                                try
                                {
                                    fileInfo.CopyTo( tempDirFile, true );
                                }
                                finally
                                {
                                    configStatusMutex.ReleaseMutex();
                                }
                            }
                            else
                            {
                                continue;
                            }
                            tempFiles.Enqueue( new TempFileData( tempDirFile, htmlUnitDir.Name ) );

                            if ( firstCall ) // if not the first call, don't delete these!!
                            {
                                // On the first call the source is removed after copying, so that
                                // pass does not find these files again.
                                fileInfo.Delete();
                            }
                        }
                    }// foreach file
                } // if not the tmp dir
            }//foreach unit
        }

		/// <summary>
		/// Deletes the temporary folder recursively if present, then recreates it empty.
		/// </summary>
		private void CreateTempDir()
		{
			// To avoid data contention, only this method/class is allowed to create directories
			DirectoryInfo[] dirs = htmlDir.GetDirectories();
			foreach ( DirectoryInfo di in dirs )
			{
				if ( di.Name == AcquityModuleFiles.TEMPACQUITYCONNECTIONSINSIGHTDIRECTORY )
				{
					di.Delete( true ); 
					break;
				}
			}
            // now create new tempdir
			htmlDir.CreateSubdirectory( AcquityModuleFiles.TEMPACQUITYCONNECTIONSINSIGHTDIRECTORY );
		}
	}

}
