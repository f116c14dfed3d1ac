// Stand-in for the error reporting helper (Nokia.NLib.ExceptionHelper): writes the exception to
// the error output instead of an event log, and asks nothing.
using System;

namespace Nokia.NLib
{
    public static class ExceptionHelper
    {
        public static void ProcessUnhandledExceptionEventLogNoConf(Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
    }
}
