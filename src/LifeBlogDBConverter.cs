/*
 * Converts the objects of the old database into the MDS datastore while running on a
 * BackgroundWorker. A caller sets DataStore (which also extends the store's schema) and may pass a
 * database path or call Init. It then runs Convert or Work. That builds ConnectionInfo lazily,
 * then builds DatabaseMapper from it, fetches every object ID and hands batches to LB2MDSConverter
 * until all are done or cancellation is requested. Localized text, error reports and added-item
 * notices all go out through events, so a host with no handlers gets null strings and silent
 * reports. A named system mutex lets hosts keep two conversions from overlapping.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Microsoft.Win32;

using Nokia.NLib;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.NPResources;

using LBDomainObjectsLib;
using LBDatabaseMapperLib;
using LBEnumLib;
using MdsConstants = Nokia.LBDBConv.MDSConstants;

namespace Nokia.LBDBConv
{

    public class LifeblogDBConverter : NPWorkerClient, IDisposable
    {
        /// <summary>
        /// Subkey opened under HKEY_LOCAL_MACHINE in Work to read the CurrentUICulture value.
        /// </summary>
        private const string HKEY_NOKIA_SETTINGS = @"Software\Nokia\NSLauncher";
        /// <summary>
        /// A full key path that includes the hive name; it is handed to ConnectionInfo.RegistryKey
        /// rather than opened here.
        /// </summary>
        private const string HKEY_CURRENT_USER	= @"HKEY_CURRENT_USER\Software\Nokia\Nokia Lifeblog 2.0";
		/// <summary>
		/// Value name read by GetLifeblogLangID.
		/// </summary>
		private	const string PRODUCTLANG		= @"ProductLanguage";
        //registry entries for Nokia Photos installation
        private const string NP_HKEY_LOCAL_MACHINE = @"Software\Nokia\NokiaPhotos";
        private const string NP_INSTALLDIR = "InstallDir"; //base directory where NP is installed

        public delegate String LocalizeStringDelegate(String ID);
        public delegate void ExceptionSSEDelegate(String source, string message, Exception ex);
        public delegate void ExceptionDelegate(Exception ex);
        public delegate void AddedToDSDelegate(Nokia.MPlatform.MItems.IMEnum items);
        public event LocalizeStringDelegate LocalizeString;
        public event ExceptionSSEDelegate  OnExceptionSSE;
        public event ExceptionDelegate OnException;
        public event AddedToDSDelegate AddedToDS;

        /// <summary>
        /// Returns whatever the LocalizeString handler returns, or null when none is attached; with
        /// several handlers the last one's return value wins.
        /// </summary>
        public String GetLocalizedStr(String ID)
        {
            if (LocalizeString != null)
                return LocalizeString(ID);
            else
                return null;
        }

        /// <summary>
        /// Both ReportException overloads raise their event only when a handler is attached, so
        /// without a subscriber a report does nothing.
        /// </summary>
        public void ReportException(String source, String message, Exception ex)
        {
            if (OnExceptionSSE != null)
                OnExceptionSSE(source, message, ex);
        }

        public void ReportException(Exception ex)
        {
            if (OnException != null)
                OnException(ex);
        }

        public void ReportItemsAddedtoDS(Nokia.MPlatform.MItems.IMEnum items)
        {
            if (AddedToDS != null)
                AddedToDS(items);
        }

        private ILBConnectionInfo _lbConnectionInfo = null;
        private LBDatabaseMapperClass _lbDBMapper = null;
        private IMDataStore _datastore = null;

        /// <summary>
        /// Created on first read and initialized once with the ConnectionInfo of that moment, so a
        /// later Init does not reach an existing mapper; setting null makes the next read build a
        /// fresh one.
        /// </summary>
        public LBDatabaseMapperClass DatabaseMapper
        {
            get
            {
                if (null == _lbDBMapper)
                {
                    _lbDBMapper = new LBDatabaseMapperClass();
                    _lbDBMapper.Init(ConnectionInfo, 0);
                }

                return _lbDBMapper;
            }
            set
            {
                _lbDBMapper = value;
            }
        }

        /// <summary>
        /// Connection info for the old database. Unless a database path was given,
        /// the data is read from the NokiaLifeblogData folder in the user's documents.
        /// </summary>
        public ILBConnectionInfo ConnectionInfo
        {
            get
            {
                // Built only once; calling Init with a non-null value before the first read
                // replaces this default entirely.
                if (_lbConnectionInfo == null)
                {
                    _lbConnectionInfo = new LBConnectionInfoClass();

                    string strDefaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NokiaLifeblogData");

                    if (_databasePath != null && _databasePath.Length > 0)
                    {
                        strDefaultPath = _databasePath;
                    }

                    // With root R, the database resolves to R\DataBase_2\NokiaLifeblogDataBase.db3
                    // and the store to R\DataStore, while the temp path is always under the system
                    // temp folder whatever the root.
                    _lbConnectionInfo.DatabasePath = Path.Combine(strDefaultPath, "DataBase_2\\NokiaLifeblogDataBase.db3");
                    _lbConnectionInfo.DataStorePath = Path.Combine(strDefaultPath, "DataStore");
                    _lbConnectionInfo.ThumbnailDBPath = Path.Combine(strDefaultPath, "Thumbnails_2\\NokiaLifeblogThumbnails.db3");
                    _lbConnectionInfo.TempPath = Path.Combine(System.IO.Path.GetTempPath(), "Nokia Photos"); 
                    _lbConnectionInfo.RegistryKey = HKEY_CURRENT_USER;

                }
                return _lbConnectionInfo;
            }
        }

        public IMDataStore DataStore
        {
            get
            {
                return _datastore;
            }
            set
            {
                // The embedded schema is merged into the store's config on every assignment; when
                // the resource loads, the assigned store must be non-null or the cast and call
                // throw.
                _datastore = value;
                string nokiaPhotosSchema = NPResourceUtilities.LoadembeddedResourceFile("NPResources.ClientSchema_NokiaPhotos.xml");
                if (nokiaPhotosSchema != null)
                    ((IMDataStoreConfig)_datastore.Config).ExtendSchema(nokiaPhotosSchema);
            }
        }

        /// <summary>
        /// Created once per converter and shared by the lock and unlock methods; the name makes it
        /// visible to other processes.
        /// </summary>
        Mutex mutexConversion;
        public bool LockGlobalConversionMutex()
        {
            if (mutexConversion == null)
                mutexConversion = new Mutex(false, Constants.GLOBAL_CONV_MUTEX_NAME);

            try
            {
                // Waits at most tsConversionMutexTimeout (500 ms); false means another holder kept
                // it for that whole time.
                return mutexConversion.WaitOne(Constants.tsConversionMutexTimeout, false);
            }
            catch (AbandonedMutexException)
            {//probably the previous app instance crashed => return true
                // A wait that ends in AbandonedMutexException still grants ownership, so reporting
                // success matches a normal acquire.
                return true;
            }
        }

        public void UnlockGlobalConversionMutex()
        {
            // Only the thread that got true from LockGlobalConversionMutex may release it;
            // otherwise ReleaseMutex throws.
            if (mutexConversion != null)
                mutexConversion.ReleaseMutex();
        }


        private String _databasePath;

        public LifeblogDBConverter()
            :this(null)
        {
        }

        public LifeblogDBConverter(String databasePath)
        {
            // Stored before any ConnectionInfo read, because that getter looks at it only on its
            // first build.
            _databasePath = databasePath;
            DatabaseMapper = null; /*lazy creation*/
            _datastore = null; /*no default initialisation, must call with specific parameters*/
        }

        /// <summary>
        /// Drops references only; it neither releases the conversion mutex nor disposes the mapper
        /// or store.
        /// </summary>
        public override void Dispose()
        {
            _databasePath = null;
            DatabaseMapper = null;
            _datastore = null;
        }

        public void Init(ILBConnectionInfo lbInfo)
        {
            // A null argument is ignored and keeps the current or lazily built connection info.
            if (lbInfo != null)
                _lbConnectionInfo = lbInfo;
        }

        /// <summary>
        /// Converts all LifeblogItems and TextUpdates from existing Database to MDS
        /// </summary>
        /// <returns>Conversion Duration</returns>
        public TimeSpan Convert(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // e.Argument carries the batch size; System.Convert is written out because inside this
            // class the name Convert finds the method.
            return Convert(System.Convert.ToInt32(e.Argument),worker,e);
        }

        public virtual TimeSpan Convert(
            int nItemsInTransaction
            , BackgroundWorker worker
            , DoWorkEventArgs e)
        {
            // Work returns an array of duration and failed objects on success, but a bare TimeSpan
            // on early exit or error, so both shapes are unwrapped here.
            Object result = Work(nItemsInTransaction, worker, e);
            Object[] results = result as Object[];
            if (results != null)
                return (TimeSpan) results[0];
            return (TimeSpan) result;
        }
        
        public override Object Work(object nItemsInTransaction, BackgroundWorker worker, DoWorkEventArgs e)
        {
        	using(RegistryKey srk = Registry.LocalMachine.OpenSubKey(LifeblogDBConverter.HKEY_NOKIA_SETTINGS))
        	{  
        		if(srk != null)
        		{
        			// The UI culture follows this value; CurrentCulture, which drives number and
        			// date formats, changes only for right-to-left languages.
        			String strLang = (string)srk.GetValue("CurrentUICulture");
        			
        			if ( ! String.IsNullOrEmpty(strLang))
        			{
        				System.Globalization.CultureInfo l_culinfo = new System.Globalization.CultureInfo(strLang);
        				System.Threading.Thread l_currentThread = System.Threading.Thread.CurrentThread;
        				l_currentThread.CurrentUICulture = l_culinfo;
        				if (l_culinfo.TextInfo.IsRightToLeft)
        					l_currentThread.CurrentCulture = l_culinfo;
        			}
        		}
        	}
            
            // Taken before any data access so every return path reports time that includes
            // fetching.
            DateTime conversionStart = DateTime.Now;
            int nTotal = 0, nConverted = 0; 

            try
            {
                String progress = GetLocalizedStr("IDS_OLDDB_CONVERSION_GETOLDDATA");
                worker.ReportProgress(0, progress);

                ILBObjectEnum lbEnum = GetLBObjects();
                // A null enumeration means GetLBObjects has already reported the failure, so only
                // the elapsed time is returned.
                if (null == lbEnum)
                    return (DateTime.Now - conversionStart);

                LB2MDSConverter converter = new LB2MDSConverter(DataStore, DatabaseMapper);
            	String strProgress = "";

            	converter.Initialize(this);
                nTotal = lbEnum.GetCount();

                // Each pass checks cancellation, reports progress, then converts one batch of up
                // to nItemsInTransaction objects starting at nConverted, and the returned count
                // moves the cursor. The loop runs only while nConverted < nTotal, so nTotal is
                // positive in the division: 250 of 1000 gives 25 percent.
                while (nConverted < nTotal)
                {
                    if (worker.CancellationPending)
                    {
                        // Marks the BackgroundWorker run as cancelled; after the break the
                        // finalizing report, event flush and normal return still run.
                        e.Cancel = true;
                        break;
                    }
                    
                	strProgress = string.Format(GetLocalizedStr("IDS_OLDDB_CONVERSION_PROGRESS"), nConverted, nTotal);
                    
                    worker.ReportProgress(nConverted * 100 / nTotal, strProgress);

                    nConverted += ConvertNextObjects(converter, lbEnum, nConverted, (int)nItemsInTransaction);  
                }
                strProgress = GetLocalizedStr("IDS_OLDDB_CONVERSION_PROGRESS_FINALIZING");
                worker.ReportProgress(100, strProgress);


                ((IMDataStoreTools)(DataStore.Tools)).FlushEvents(1000 * 2);  //2 secs wait around AddedToStore

                // FailedObjects travels as the second element, and Convert drops it.
                return new Object[] { DateTime.Now - conversionStart, converter.FailedObjects };
            }
            catch (Exception ex)
            {
                // Measured before logging and reporting so their time is not counted.
                TimeSpan tsConvDuration = DateTime.Now - conversionStart;
                ExceptionHelper.ProcessUnhandledExceptionEventLogNoConf(ex); 
                // The message states how far conversion got, nConverted of nTotal, with the line
                // breaks passed as the first format argument.
                ReportException(GetLocalizedStr("ids-ovi-suite"), string.Format(GetLocalizedStr("IDS_PROBLEM_DURING_OLD_DB_CONVERISON"), "\n\n", nConverted, nTotal), ex);
                
                return tsConvDuration; 
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply the objects; any failure is reported through
        /// OnExceptionSSE and turned into null.
        /// </summary>
        public virtual ILBObjectEnum GetLBObjects()
        {
            try
            {
                LBDataFetcher dataFetcher = new LBDataFetcher(ConnectionInfo);
                return dataFetcher.FetchAllLBObjectIDs();
            }
            catch (Exception ex)
            {
                ReportException(GetLocalizedStr("ids-ovi-suite"), string.Format(GetLocalizedStr("IDS_PROBLEM_WITH_OLD_DB_CONNECTION"), "\n\n"), ex);
            }
            return null;
        }
        
        /// <summary>
        /// Per-batch hook; the return value must be the number of objects consumed, since Work adds
        /// it to its cursor.
        /// </summary>
        protected virtual int ConvertNextObjects(LB2MDSConverter converter, ILBObjectEnum lbObjects, int startFrom, int count)
        {
            return converter.ConvertAndAdd(lbObjects, startFrom, count, true);
        }


        /// <summary>
        /// From LIFEBLOG registry values returns the LanguageID
        /// </summary>
        /// <returns>value from registry </returns>
        private int GetLifeblogLangID()
        {
			int lang;
			
            // Returns the stored ProductLanguage value only when it is positive, so a stored 0
            // yields -1.
            try
			{
				RegistryKey bKey = Registry.LocalMachine; 
				RegistryKey NodeKey = bKey.CreateSubKey(@"SOFTWARE\Nokia\Lifeblog");
				
				int? key = (int?)NodeKey.GetValue(PRODUCTLANG);
				if(key.HasValue && key > 0)
				{
					lang = key.Value;
				}
				else
				{

					lang = -1;
				}
			}
			catch (ArgumentException ) 
			{
				// An ArgumentException from the registry calls also yields -1.
				lang = -1;
            }
            return lang;
        }
    }
}
