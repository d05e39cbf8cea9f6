// Stand-in for the debug log library (TelnoLio.Addons.NDebug.Common): each entry goes to
// standard error.
using System;

namespace TelnoLio.Addons.NDebug.Common
{
    public enum LogEventType
    {
        Debug,
        Warning,
        Error
    }

    public enum NDebugColor
    {
        Green,
        Red
    }

    public static class NDebugCommon
    {
        public static void LogEvent(LogEventType AType, string ASource, string AMessage, object[] AArgs)
        {
            var lArgs = AArgs.Length > 0 ? " (" + string.Join(", ", AArgs) + ")" : "";
            Console.Error.WriteLine($"{AType} {ASource}: {AMessage}{lArgs}");
        }

        public static void OutputDebugEvent(NDebugColor AColor, string AMessage)
        {
            Console.Error.WriteLine($"{AColor}: {AMessage}");
        }
    }
}
