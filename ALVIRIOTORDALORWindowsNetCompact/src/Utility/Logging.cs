/*
 * Provides a static, buffered logger. Each call formats a tab-separated line if its level passes
 * the current threshold and queues it; a one-shot timer later appends the queue to
 * PrinterManager.log.0 beside the executing assembly. setupLogFile must run first to set that
 * path. Before each write the file is rotated across .0 to .4 once it reaches the configured size.
 * One shared lock guards the queue, the level and the size setting, and the flush holds it for the
 * whole rotate-and-write pass. closeLogFile and outputLog force a flush.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Collections.Generic;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility
{
    public class Logging
    {
        private static readonly string TAG = typeof(Logging).Name;

        private const string DefaultFileName = "PrinterManager.log";
        /// <summary>
        /// The files use suffixes .0 to .4, and .0 is always the one being written.
        /// </summary>
        private const int FileMaxNum = 5; // max file which will be cyclical used as log files.

        private const int FlushInterval_msec = 30000;
        private const int FlushIntervalLine = 50;

        private static LogFileSize _logFileSize = LogFileSize.LOG_FILE_SIZE_1MB;

        // Default log level is ERROR
        private static Level _currentLevel = Level.ERROR;

        private static object _syncObject = new object();
        public static Queue<String> _logMessageQueue = new Queue<String>();

        // Value of timer reset is -1. Then Timer is used as once per unit.
        private static Timer _timer = new Timer(timerCallback, null, -1, -1);

        private static string _logFileFullPath;
        private static string _currentDirectory;

        /// <summary>
        /// Lower numbers are more severe. A message is kept when the current level is numerically
        /// at least its own: with INFO (2) set, INFO, WARNING and ERROR lines pass and DEBUG (3)
        /// lines are dropped.
        /// </summary>
        private enum Level
        {
            DEBUG = 3,
            INFO = 2,
            WARNING = 1,
            ERROR = 0,
        }

        public static void setupLogFile()
        {
            // The log directory is the executing assembly's directory, found by turning its
            // CodeBase URI into a local path.
            String s = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath;
            _currentDirectory = Path.GetDirectoryName(s);
            _logFileFullPath = _currentDirectory + "\\" + DefaultFileName + ".0";

            // An empty file is created only when none exists, so earlier entries in .0 are kept
            // across runs.
            if (!File.Exists(_logFileFullPath))
            {
                // Create File 
                using (FileStream fs = File.Create(_logFileFullPath))
                {
                    fs.Close();
                }
            }
        }

        public static void closeLogFile()
        {
            // Fires the timer callback once, immediately, on a timer thread, so pending messages
            // are written without waiting out the 30 s delay.
            _timer.Change(0, -1);
        }

        public static void setupLogLevel(int level)
        {

            // This line is logged at INFO before the change, so it appears only if the previous
            // level already allowed INFO.
            i(TAG, "", "Set up log level to " + level);
            // Set up the log level
            lock (_syncObject)
            {
                // Values outside 0 to 3 match no case, so the level stays unchanged and only a
                // warning is added below.
                switch (level)
                {
                    case 0:
                        _currentLevel = Level.ERROR;
                        break;
                    case 1:
                        _currentLevel = Level.WARNING;
                        break;
                    case 2:
                        _currentLevel = Level.INFO;
                        break;
                    case 3:
                        _currentLevel = Level.DEBUG;
                        break;
                }
            }
            // If selection is out of range
            if (level < 0 || 3 < level)
            {
                w(TAG, "", "Incorrect log level!");
            }
        }

        /// <summary>
        /// Returns 0 to 3, the same numbers setupLogLevel accepts.
        /// </summary>
        public static int getLogLevel()
        {
            i(TAG, "", "Get  log level. ");
            // Get the log level
            return (int)_currentLevel;
        }

        public static void setupLogFileSize(LogFileSize size)
        {
            i(TAG, "", "Set up log file size to " + size);
            // Set up the log file size
            lock (_syncObject)
            {
                // The new size takes effect at the next flush, when the current file's length is
                // compared against it.
                Logging._logFileSize = size;
            }
        }

        public static void i(string tag, string address, String s)
        {
            LogOut(tag, address, s, "i", Level.INFO);
        }

        public static void w(string tag, string address, String s)
        {
            LogOut(tag, address, s, "w", Level.WARNING);
        }

        public static void e(string tag, string address, String s)
        {
            LogOut(tag, address, s, "e", Level.ERROR);
        }

        public static void d(string tag, string address, String s)
        {
            LogOut(tag, address, s, "d", Level.DEBUG);
        }

        /// <summary>
        /// Produces the date and time, the tick count in brackets, the tag with the thread id, the
        /// level name, the address and the message. The fields are tab-separated and the line ends
        /// with CRLF.
        /// </summary>
        private static string generateInfoWithFormat(Level level, int id, String address, String tag, String s)
        {
            CultureInfo cultureInfo = new CultureInfo(CultureInfo.CurrentCulture.Name);
            String timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", cultureInfo);
            StringBuilder builder = new StringBuilder();
            builder.Append(timestamp);
            builder.Append("(");
            builder.Append(Environment.TickCount.ToString());
            builder.Append(")");
            builder.Append("\t");
            builder.Append(tag);
            builder.Append("(");
            builder.Append(id.ToString());
            builder.Append(")");
            builder.Append("\t");
            builder.Append(level.ToString());
            builder.Append("\t");
            builder.Append(address);
            builder.Append("\t");
            builder.Append(s);
            builder.Append("\r\n");
            return builder.ToString();
        }

        /// <summary>
        /// Enqueue log-message to queue for buffering. Copy the messages to log file(PrinterManager.log.0) 
        /// when 30 seconds have passed since the last message was queued or more than 50 LOGs are queued.
        /// </summary>
        /// <param name="message"></param>
        private static void handleLog(string message)
        {
            // buffering log data
            lock (_syncObject)
            {
                _logMessageQueue.Enqueue(message);
            }

            // If more than 50 messages are pending, the timer fires at once. Otherwise each
            // message resets the one-shot timer to 30 s, and Change replaces any earlier due time,
            // so a steady flow keeps postponing the write.
            if (_logMessageQueue.Count > FlushIntervalLine)
            {
                _timer.Change(0, -1);
            }
            else
            {
                _timer.Change(FlushInterval_msec, -1);
            }
        }

        private static void timerCallback(Object state)
        {
            lock (_syncObject)
            {
                // If an exception occurs before the queue is emptied, such as an unset path, the
                // messages stay for the next flush. If one occurs during the write, that batch is
                // lost.
                try
                {
                    FileInfo fPrinterManagerLog = new FileInfo(_logFileFullPath);

                    // Rotation is checked before this batch is written, so one batch can push .0
                    // past the limit. The size setting's integer value is compared as a byte
                    // count.
                    if (fPrinterManagerLog.Length >= (int)(Logging._logFileSize))
                    {
                        bool result = rotateLogFile();
                        if (!result)
                        {    //Failed to Change logfile 
                            // When rotation fails, the queued messages are discarded rather than
                            // written.
                            _logMessageQueue.Clear();   //Delete the log queue.
                            return;
                        }
                    }

                    // The queue is copied and emptied under the lock, then written in order in
                    // append mode with the platform default encoding.
                    string[] str = _logMessageQueue.ToArray();
                    _logMessageQueue.Clear();

                    // Copy the message to file. Open with FileMode.Append open flag.
                    using (var file = new StreamWriter(_logFileFullPath, true, Encoding.Default))
                    {
                        for (int i = 0; i < str.Length; i++)
                        {
                            file.Write(str[i]);
                        }
                        file.Flush();
                        file.Close();
                    }
                }
                catch
                {
                    // If copy failed, do not notice the failed raison to caller. Because it will not be improved.
                }
            }
        }

        /// <summary>
        /// Copies .3 to .4, then .2 to .3, and so on down to .0 to .1, each overwriting its target.
        /// Each file is thus copied before it is overwritten, and the previous .4 is lost. .0 is
        /// then recreated empty. A failed copy stops the loop and returns false, though .0 is still
        /// recreated. A null or empty path returns false without touching any file.
        /// </summary>
        private static bool rotateLogFile()
        {
            bool bRet = true;
            if ((_logFileFullPath != null) && (_logFileFullPath.Length > 0))//Success to Extract the path of Current file.
            {
                // rotates the file. PrinterManager.log.4 will be overwritten.
                for (int i = FileMaxNum - 2; i >= 0; --i)
                {
                    FileInfo logFileFrom = new FileInfo(_currentDirectory + "\\" + DefaultFileName + "." + i);
                    if (logFileFrom.Exists)
                    {
                        FileInfo logFileTo = new FileInfo(_currentDirectory + "\\" + DefaultFileName + "." + (i + 1));
                        try
                        {
                            logFileFrom.CopyTo(logFileTo.ToString(), true);
                        }
                        catch
                        {
                            bRet = false;
                            break;
                        }
                    }
                }
                //Create New logFile
                using (FileStream fs = File.Create(_logFileFullPath))
                {
                    fs.Close();
                }
            }
            else
            {
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Convert the byte array to the string - Internal use
        /// </summary>
        ///
        /// <param name="array">Byte array to be converted</param>
        /// <param name="size">Data size</param>
        ///
        /// <returns>String converted</returns>
        public static string getByteArrayString(byte[] array, int size)
        {
            StringBuilder builder = new StringBuilder();

            // Each byte becomes two upper-case hex digits and a space, so {0x0A, 0xFF} with size 2
            // gives "0A FF ". size must not exceed the array length.
            for (int n = 0; n < size; n++)
            {
                builder.Append(String.Format("{0:X2} ", array[n]));
            }

            return builder.ToString();
        }

        private static void LogOut(string tag, string address, String s, String type, Level level)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(type);
            builder.Append("[");
            builder.Append(tag);
            builder.Append("(");
            builder.Append(Thread.CurrentThread.ManagedThreadId);
            builder.Append(")");
            builder.Append("]:");
            builder.Append(s);

            if (_currentLevel >= level)
            {
                handleLog(generateInfoWithFormat(level, Thread.CurrentThread.ManagedThreadId, address, tag, s));
            }
        }

        public static void outputLog()
        {
            // Runs the flush synchronously on the caller's thread, taking the same lock as a
            // timer-driven flush.
            timerCallback(null);
        }
    }
}
