using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace XSOverlay
{
    /// <summary>
    /// The Logger class helps to ensure player issues are reported within a single file. This is used to report log data without having connection to a debug server or having the VRChat console window available.
    /// </summary>
    public class Logger : MonoBehaviour
    {
        private string ApplicationFilePath;
        private string LogName = "output_log";
        private string SessionStartTime;
        private readonly object LogLock = new object();

        [SerializeField] private int LogCount = 10;

        private void Awake()
        {
            // One file per session, named by its start time; the format sorts by name in date
            // order.
            SessionStartTime = System.DateTime.Now.ToString("yyyy-MM-dd__HH.mm.ss");
            ApplicationFilePath = Application.persistentDataPath + "/output_logs";
            // The threaded callback can run off the main thread.
            Application.logMessageReceivedThreaded += HandleLog;
        }

        private void Start()
        {
            ClearOldLogs();
        }

        private void OnApplicationQuit()
        {
            ClearOldLogs();
            Application.logMessageReceivedThreaded -= HandleLog;
        }

        /// <summary> This handles the core logging functionality, it reports all types of debug logging from the Unity Engine.
        /// - Debug.Log
        /// - Debug.LogWarning
        /// - Debug.LogError
        /// </summary>
        private void HandleLog(string logString, string stackTrace, LogType type)
        {
            if (!Directory.Exists(ApplicationFilePath))
            {
                Directory.CreateDirectory(ApplicationFilePath);
            }

            string logPath = ApplicationFilePath + "/" + LogName + "_" + SessionStartTime + ".txt";

            // Only Log Warnings and above.
            if (type != LogType.Log) //Log everything above just a simple message
            {
                // Every type except a plain Log, including Warning, is written under the ERROR
                // header and reported to analytics.
                // The threaded callback can run on several threads at once, so appends take turns.
                lock (LogLock)
                {
                    File.AppendAllText(logPath, "\n\n--- ERROR ENCOUNTERED ---\n " + logString + " " + stackTrace + " \n\n");
                }
                XSOEventSystem.Current.EventAnalyticsError(logString, stackTrace);
            }
            else
            {
                lock (LogLock)
                {
                    File.AppendAllText(logPath, logString + "\n"); //Just log normal messages.
                }
            }
        }

        /// <summary>
        /// Clears the oldest log files beyond the configured log count.
        /// </summary>
        private void ClearOldLogs()
        {
            // Nothing has been logged yet on a first run, so there is no folder to clear.
            if (!Directory.Exists(ApplicationFilePath)) return;
            // GetFiles order is taken to be oldest first, which only holds if every file in the
            // folder sorts by name in date order.
            var dirFiles = System.IO.Directory.GetFiles(ApplicationFilePath);
            if (dirFiles.Length >= LogCount)
            {
                XSTools.log("Cleaning up old log files...");
                int count = 0;
                // Deletes the first Length − LogCount files, e.g. 13 files with LogCount 10
                // deletes 3.
                for (int i = dirFiles.Length; i > LogCount; i--)
                {
                    System.IO.File.Delete(dirFiles[count]);
                    count++;
                }
            }
        }
    }
}
