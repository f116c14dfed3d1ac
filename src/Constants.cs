using System;

namespace Nokia.LBDBConv
{
    /// <summary>
    /// Values shared by the converter: schema file name, global conversion mutex name and timeout,
    /// and the sentinel values that mark invalid fields read from the old database.
    /// </summary>
    public struct Constants
    {
        public const String	LB_SCHEMA_EXTENSION_FILE	= "ClientSchema_Lifeblog.xml";

        //The global conversion mutex. See LockGlobalConversionMutex() and UnlockGlobalConversionMutex()
		public const String DEFAULT_APP_NAME				= "LBDatabaseConverter";
		public const String GLOBAL_CONV_MUTEX_NAME			= "Nokia.LifeBlogDBConversion";

        //Invalid values for items read from LB database
        public const Int32	LB_INVALID_LONG			= -2147483647;   //0x80000001
        public const Int32	LB_INVALID_LONG2		= -2147483647-1; //0x80000000

        public const Double	LB_INVALID_DATE			= 0;
        /// <summary>
        /// FromOADate(0) gives 30 December 1899; a date equal to it is read as no date.
        /// </summary>
        public static readonly DateTime LB_INVALID_DATETIME = DateTime.FromOADate(LB_INVALID_DATE);

        /// <summary>
        /// LockGlobalConversionMutex waits at most this long before reporting that another
        /// conversion holds the mutex.
        /// </summary>
        public static readonly TimeSpan tsConversionMutexTimeout = TimeSpan.FromMilliseconds(500);
    }
}
