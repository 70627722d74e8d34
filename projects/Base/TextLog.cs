/*
 * Writes messages through an NLog logger, mapping numeric severities onto NLog levels, and reads
 * back the text of the current log file. The exception overloads log the inner-exception chain
 * innermost first, then the outer exception at the Fatal level. Only Fatal messages can trigger a
 * mail through SMTP.sendTextMail. Each method catches its own exceptions, so logging does not
 * throw to the caller.
 */
using System;
using NLog;
using System.IO;
using NLog.Targets;

namespace Base
{
    public class TextLog
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The level ranges are: below 100 is Trace, 100–199 Debug, 200–299 Info, 300–499 Warn,
        /// 500–899 Error, and 900–1000 Fatal. A level above 1000 matches no branch and is dropped,
        /// so 1001 logs nothing.
        /// </summary>
        public static void AddMessage(int level, string message, bool sendMail = false)
        {
            try
            {
                if (level < 100)
                {
                    logger.Log(NLog.LogLevel.Trace, message);
                }
                else if (level >= 100 && level < 200)
                {
                    logger.Log(NLog.LogLevel.Debug, message);
                }
                else if (level >= 200 && level < 300)
                {
                    logger.Log(NLog.LogLevel.Info, message);
                }
                else if (level >= 300 && level < 500)
                { 
                    logger.Log(NLog.LogLevel.Warn, message);
                }
                else
                    if (level >= 500 && level < 900)
                {
                    logger.Log(NLog.LogLevel.Error, message);
                }
                else
                    if (level >= 900 && level <= 1000)
                {
                    logger.Log(NLog.LogLevel.Fatal, message);

                    // Mail goes out only for Fatal levels, so a sendMail request at level 500 is
                    // ignored.
                    if (sendMail)
                    {
                        SMTP.sendTextMail("debug@mailhost.example", "ArgosServiceV2", "Fehlermeldung von ArgosV2: \r\n" + message, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // do nothing
            }
        }

        public static void AddMessage(Exception exc, bool sendMail = false)
        {
            try
            {
                if (exc.InnerException != null)
                {
                    // Inner exceptions recurse first with sendMail false. A chain of three
                    // exceptions therefore writes three Fatal entries, innermost first, and mails
                    // at most the outermost one.
                    AddMessage(exc.InnerException, false);
                }

                AddMessage(1000,"Exception " + exc.Message + ", StackTrace: " + exc.StackTrace + "\n", sendMail);
            }
            catch (Exception ex)
            {
                // do nothing
            }

        }

        public static void AddMessage(Exception exc, string hint, bool sendMail = false)
        {
            try
            {
                if (exc.InnerException != null)
                {
                    // This keeps the same order as the overload without a hint, and the hint is
                    // prefixed to every entry.
                    AddMessage(exc.InnerException, hint, false);
                }

                AddMessage(1000, hint +  ": Exception " + exc.Message + ", StackTrace: " + exc.StackTrace + "\n", sendMail);
            }
            catch (Exception ex)
            {
                // do nothing
            }

        }

        public static string getLogContent()
        {
            string text = null;

            try
            {
                var fileTarget = (FileTarget)NLog.LogManager.Configuration.FindTargetByName("logfile");

                // Need to set timestamp here if filename uses date. For example - filename="${basedir}/logs/${shortdate}/trace.log"
                var logEventInfo = new LogEventInfo { TimeStamp = DateTime.Now };
                // Rendering with the current time resolves date-based parts of the file name to
                // today's file.
                string filePath = fileTarget.FileName.Render(logEventInfo);

                if (!File.Exists(filePath))
                    throw new Exception("Log file does not exist.");
                text = File.ReadAllText(filePath);
            }
            catch (Exception e)
            {
                // Any failure, including a missing target or a missing file, returns this fixed
                // text instead of an exception.
                text = "Fehler beim Auslesen des Logs.";
                // do nothing
            }

            return text;
        }

        
    }
}
