// Stand-in for the host workstation's library (UniLib.Logger): errors go to standard error.
using System;

namespace UniLib.Logger
{
    public static class Log
    {
        public static void Error(Exception exception) => Console.Error.WriteLine(exception);
    }
}
