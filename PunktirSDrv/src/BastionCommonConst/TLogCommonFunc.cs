/*
 * Writes timestamped lines to per-name log files in the folder of the running assembly, and passes
 * debug, warning and error messages to NDebugCommon.LogEvent. Both WriteLog variants call
 * CheckLogSize on an existing file before they append. A file over the size limit is therefore
 * renamed aside, and the append then creates a new file. Failures inside these helpers are not
 * thrown: a size-check error goes to DebugMes and a write error goes to ErrorMes.
 */
using System;
using System.IO;
using System.Reflection;
using TelnoLio.Addons.NDebug.Common;

namespace BastionCommonConst
{
    internal static class TLogCommonFunc
    {
        /// <summary>
        /// Counted in megabytes and multiplied by LogSizeLimitMult, which is bytes per megabyte, so
        /// the threshold is 20 × 1048576 = 20971520 bytes. Only a file strictly larger than that is
        /// rotated.
        /// </summary>
        private static int LogSizeLimit = 20;
        private static int LogSizeLimitMult = 1048576;
        public static string LogFileExt = ".log";
        public static string LogFileWriteError = "Ошибка записи log-файла";

        /// <summary>
        /// Rotation renames the log to "&lt;name&gt;_&lt;count&gt;", counting up from the number of
        /// matching files found in the whole directory tree to the first name not taken, for
        /// example app_00000003.log. The next write then starts a fresh file.
        /// </summary>
        public static void CheckLogSize(string AFilename)
        {
            try
            {
                using (var fileStream = new FileStream(AFilename, FileMode.Open))
                {
                    var sz = fileStream.Length;
                    // The stream is closed before File.Move so the file is not held open while it
                    // is renamed.
                    fileStream.Close();

                    if (sz > LogSizeLimitMult * LogSizeLimit)
                    {
                        var dirname = Path.GetDirectoryName(AFilename);
                        if (dirname != null)
                        {
                            // The pattern matches the base name followed by anything, in every
                            // subfolder, so the live log itself is counted in the starting number.
                            var files = Directory.GetFiles(dirname,
                                Path.GetFileNameWithoutExtension(AFilename) + "*", SearchOption.AllDirectories);
                            var lNumber = files.Length;
                            string lNewName;
                            do
                                lNewName = $"{dirname}{Path.DirectorySeparatorChar}{Path.GetFileNameWithoutExtension(AFilename)}_{lNumber++:00000000}{Path.GetExtension(AFilename)}";
                            while (File.Exists(lNewName));
                            File.Move(AFilename, lNewName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugMes("Ошибка вычисления размера лога: Exception: " + e.Message);
            }
        }

        public static void WriteLog(string AStr, String AIniFileName, string AIP = "", string ABeforeStr = "")
        {
            try
            {
                // Log files sit next to the executing assembly, not in the working directory. If
                // no directory can be derived, nothing is written.
                var dirpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (AIP == "")
                    AIP = "нет IP";
                // The name is AIniFileName, a space, AIP in parentheses and ".log", so each source
                // address gets its own file. An empty AIP has already been replaced by a fixed
                // placeholder text.
                string filepath = AIniFileName + " (" + AIP + ")" + LogFileExt;
                if (dirpath != null)
                {
                    filepath = Path.Combine(dirpath, filepath);
                    if (File.Exists(filepath))
                        CheckLogSize(filepath);
                    using (var LogFile = new StreamWriter(filepath, true))
                    {
                        LogFile.WriteLine(DateTime.Now + ": " + ABeforeStr + ": " + AStr);
                        LogFile.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // AIniFileName goes to LogEvent as a format argument, not as part of the message
                // text.
                ErrorMes(LogFileWriteError + ": " + e.Message, AIniFileName);
            }
        }

        public static void WriteLog2(string AStr, string AIniFileName)
        {
            try
            {
                var dirpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Same flow as WriteLog, but the file is just AIniFileName + ".log" and lines
                // carry no prefix field.
                var filepath = AIniFileName + LogFileExt;
                if (dirpath != null)
                {
                    filepath = Path.Combine(dirpath, filepath);
                    if (File.Exists(filepath))
                        CheckLogSize(filepath);
                    using (var LogFile = new StreamWriter(filepath, true))
                    {
                        LogFile.WriteLine(DateTime.Now + ": " + AStr);
                        LogFile.Close();
                    }
                }
            }
            catch (Exception e)
            {
                ErrorMes(LogFileWriteError + ": " + e.Message, AIniFileName);
            }
        }

        public static void DebugMes(string AMessage, params object[] Args)
        {
            // Frame 0 is this method, so frame 1 names the calling method, which LogEvent records
            // as the source. WarningMes and ErrorMes do the same with their own event types.
            var st = new System.Diagnostics.StackTrace();
            NDebugCommon.LogEvent(LogEventType.Debug, st.GetFrame(1).GetMethod().Name, AMessage, Args);
        }

        public static void WarningMes(string AMessage, params object[] Args)
        {
            var st = new System.Diagnostics.StackTrace();
            NDebugCommon.LogEvent(LogEventType.Warning, st.GetFrame(1).GetMethod().Name, AMessage, Args);
        }

        public static void ErrorMes(string AMessage, params object[] Args)
        {
            var st = new System.Diagnostics.StackTrace();
            NDebugCommon.LogEvent(LogEventType.Error, st.GetFrame(1).GetMethod().Name, AMessage, Args);
        }
    }
}
