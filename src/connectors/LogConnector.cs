/*
 * Finds iMindMap 10's log folder and its pax logging preferences file. It lists and deletes log
 * files and switches debug logging. The constructor reads the whole preferences file into
 * loadedLoggerConfig and parses the root logger level and the file appender's maximum size from
 * it. The DebugMode setter edits that text and writes it back over the file. The log list is
 * refilled from disk each time LogFiles is read and each time ClearLogs runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace com.jalnotro.diagnostics.connectors
{
    class LogConnector : AbstractiMindMap10Connector
    {
        #region format_strings

        private static String LOG_DIRECTORY_NAME = "imindmap_cache10" + Path.DirectorySeparatorChar + "logs";
        private static String LOGGER_PREFERENCES_NAME = "configurations" + Path.DirectorySeparatorChar 
            + "services" + Path.DirectorySeparatorChar + "org.ops4j.pax.logging.properties";

        #endregion

        #region additional_attributes

        /// <summary>
        /// Sizes are in kilobytes, matching the K written after MaxFileSize: 512K normally and
        /// 4096K in debug.
        /// </summary>
        private static int DEFAULT_LOG_SIZE = 512;
        private static int DEBUG_LOG_SIZE = 4 * 1024;

        #endregion

        // query attributes
        private int logSize = DEFAULT_LOG_SIZE;

        // located attributes
        private String log_dir;
        private String log_preferences_file;
        /// <summary>
        /// The same list instance is refilled in place and handed to every caller of LogFiles.
        /// </summary>
        private List<String> logFiles;

        // state attributes
        private String loadedLoggerConfig;
        private Boolean isInDebug;

        /// <summary>
        /// Constructs a default log connector
        /// </summary>
        public LogConnector() : base()
        {
            // create the files list
            logFiles = new List<String>();

            // import the log files
            LocateLogDirectory();

            // import the preferences location to the connector task schedule
            LocateLogPreferencesFile();

            // load the logging configuration (pax logging)
            LoadLoggerConfig();
            // Parsing reads loadedLoggerConfig, so it must run after LoadLoggerConfig.
            ParseLoggerConfig();
        }

        public Boolean HasLocatedLogDirectory
        {
            get { return log_dir != null; }
        }

        /// <summary>
        /// Each read lists the folder again, so files added since construction appear. If the
        /// folder has gone, the previous contents are returned.
        /// </summary>
        public List<string> LogFiles
        {
            get 
            {
                if (log_dir != null)
                {
                    if (Directory.Exists(log_dir))
                    {
                        PopulateLogFilesList();
                    }
                }
                return logFiles; 
            }
        }        

        private void LocateLogDirectory()
        {
            if (Directory.Exists(cache_dir + Path.DirectorySeparatorChar + LOG_DIRECTORY_NAME))
            {
                log_dir = cache_dir + Path.DirectorySeparatorChar + LOG_DIRECTORY_NAME;
            }
        }

        private void LocateLogPreferencesFile()
        {
            // A missing preferences file is fatal here, unlike a missing log folder. The exception
            // ends construction, and MainWindow then shuts down.
            if (File.Exists(install_dir + Path.DirectorySeparatorChar + LOGGER_PREFERENCES_NAME))
            {
                log_preferences_file = install_dir + Path.DirectorySeparatorChar + LOGGER_PREFERENCES_NAME;
            }
            else
            {
                throw new Exception("Could not load logger preferences file");
            }
        }

        private void LoadLoggerConfig()
        {
            TextReader iniReader = new StreamReader(log_preferences_file);
            loadedLoggerConfig = iniReader.ReadToEnd();
            iniReader.Close();
        }

        private void SaveLoggerConfig()
        {
            StreamWriter iniWriter = new StreamWriter(log_preferences_file, false);
            iniWriter.Write(loadedLoggerConfig);
            iniWriter.Close();
        }

        /// <summary>
        /// Takes the text between log4j.rootLogger and the next comma, skipping the one character
        /// after the key, which is the = sign. For log4j.rootLogger=DEBUG, FILE the level text is
        /// DEBUG, so isInDebug becomes true.
        /// </summary>
        private void ParseLoggerConfig()
        {
            String debugParam = "log4j.rootLogger";
            int startIdx = loadedLoggerConfig.IndexOf(debugParam);
            int endIdx = loadedLoggerConfig.IndexOf(",", startIdx + debugParam.Length);

            int requiredStartIdx = startIdx + debugParam.Length + 1;
            String debugResult = loadedLoggerConfig.Substring(requiredStartIdx, (endIdx - requiredStartIdx));

            isInDebug = debugResult.Contains("DEBUG");


            // The size is read the same way, up to the next K, so MaxFileSize=512KB gives 512. If
            // that text is not a number, logSize falls back to the default for the current level.
            String sizeParam = "log4j.appender.FILE.MaxFileSize";
            int sizeStartIdx = loadedLoggerConfig.IndexOf(sizeParam);
            int sizeEndIdx = loadedLoggerConfig.IndexOf("K", sizeStartIdx + sizeParam.Length);

            int requiredSizeStartIdx = sizeStartIdx + sizeParam.Length + 1;
            String sizeResult = loadedLoggerConfig.Substring(requiredSizeStartIdx, (sizeEndIdx - requiredSizeStartIdx));
            try
            {
                logSize = Int32.Parse(sizeResult);
            }
            catch (Exception e)
            {
                if (isInDebug)
                {
                    logSize = DEBUG_LOG_SIZE;
                }
                else
                {
                    logSize = DEFAULT_LOG_SIZE;
                }
            }
        }

        private void StoreLoggerConfig()
        {
            // Rebuilds the exact old key=value text and replaces it, so the level becomes DEBUG or
            // WARN and the size becomes logSize followed by K. Every identical occurrence in the
            // text is replaced.
            String debugParam = "log4j.rootLogger";
            int startIdx = loadedLoggerConfig.IndexOf(debugParam);
            int endIdx = loadedLoggerConfig.IndexOf(",", startIdx + debugParam.Length);

            int requiredStartIdx = startIdx + debugParam.Length + 1;
            String debugResult = loadedLoggerConfig.Substring(requiredStartIdx, (endIdx - requiredStartIdx));

            String parameter = (isInDebug)?("DEBUG"):("WARN");
            // With debug off, log4j.rootLogger=DEBUG, FILE becomes log4j.rootLogger=WARN, FILE.
            loadedLoggerConfig = loadedLoggerConfig.Replace(debugParam + "=" + debugResult + ",", debugParam + "=" + parameter + ",");

            String sizeParam = "log4j.appender.FILE.MaxFileSize";
            int sizeStartIdx = loadedLoggerConfig.IndexOf(sizeParam);
            int sizeEndIdx = loadedLoggerConfig.IndexOf("K", sizeStartIdx + sizeParam.Length);

            int requiredSizeStartIdx = sizeStartIdx + sizeParam.Length + 1;
            String sizeResult = loadedLoggerConfig.Substring(requiredSizeStartIdx, (sizeEndIdx - requiredSizeStartIdx));

            String sizeParameter = logSize.ToString();
            // Turning debug off, for example, changes MaxFileSize=4096K to MaxFileSize=512K.
            loadedLoggerConfig = loadedLoggerConfig.Replace(sizeParam + "=" + sizeResult + "K", sizeParam + "=" + sizeParameter + "K");
        }

        /// <summary>
        /// When no log folder was found, the list is left as it was.
        /// </summary>
        private void PopulateLogFilesList()
        {
            if (HasLocatedLogDirectory)
            {
                String[] files = Directory.GetFiles(log_dir);
                logFiles.Clear();
                for (int i = 0; i < files.Length; i++){
                    logFiles.Add(files[i]);
                }
            }
        }

        /// <summary>
        /// Refreshes the list from disk, deletes each file, then empties the list. A File.Delete
        /// failure stops the loop, and the exception goes to the caller.
        /// </summary>
        public void ClearLogs()
        {
            PopulateLogFilesList();
            if (logFiles != null && logFiles.Count > 0)
            {
                // delete the logs
                foreach (String fileToDelete in logFiles)
                {
                    File.Delete(fileToDelete);
                }

                // show the message
                MessageBox.Show("Log files cleared");
            }
            else
            {
                MessageBox.Show("There are no logs to clear");
            }
            logFiles.Clear();
        }

        /// <summary>
        /// The level and the size change together, so after any set, debug means 4096K and normal
        /// means 512K. Every set writes the file, even when the value is unchanged.
        /// </summary>
        public bool DebugMode
        {
            get { return isInDebug; }
            set 
            { 
                // cache the setting
                isInDebug = value; 

                // set the max log file size
                if (isInDebug)
                {
                    logSize = DEBUG_LOG_SIZE;
                }
                else
                {
                    logSize = DEFAULT_LOG_SIZE;
                }

                // store and save the config
                StoreLoggerConfig();
                SaveLoggerConfig();
            }
        }

    }
}
