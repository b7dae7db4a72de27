/*
 * Reads the iMindMap 10 startup ini from the install folder, exposes its -Xmx heap size in
 * megabytes, and can ask the running program to close. The constructor finds the file (and throws
 * if it is absent), reads it whole, and parses the number between the first -Xmx and the next M.
 * Setting MemoryAllowance edits only the text held in memory, so Save must be called to write it
 * to the file.
 */
using System;
using System.IO;
using System.Windows;

namespace com.jalnotro.diagnostics.connectors
{
    class StartupIniConnector : AbstractiMindMap10Connector
    {
        private static String STARTUP_INI_FILENAME = "iMindMap 10.ini";
        private static String STARTUP_EXE_FILENAME = "iMindMap 10.exe";

        /// <summary>
        /// Both values are -1 until LoadMemoryAllowance runs. initialMemoryAllowance holds the
        /// value currently in the text, so the next edit can find its token.
        /// </summary>
        private Int32 initialMemoryAllowance = -1;
        private Int32 currentMemoryAllowance = -1;
        private String startup_ini_file_path;
        private String currentStartupIniFileContents;

        /// <summary>
        /// Constructs a default startup ini connector
        /// </summary>
        public StartupIniConnector()
            : base()
        {
            LocateStartupIniFile();
            // Each step needs the one before it: the path, then the file contents, then the parse.
            InitialiseIniFile();
            LoadMemoryAllowance();
        }

        private void LocateStartupIniFile()
        {
            if (File.Exists(install_dir + Path.DirectorySeparatorChar + STARTUP_INI_FILENAME))
            {
                startup_ini_file_path = install_dir + Path.DirectorySeparatorChar + STARTUP_INI_FILENAME;
            }
            else
            {
                throw new Exception("Unable to find startup ini file");
            }
        }

        private void InitialiseIniFile()
        {
            TextReader iniReader = new StreamReader(startup_ini_file_path);
            currentStartupIniFileContents = iniReader.ReadToEnd();
            iniReader.Close();
        }

        private void LoadMemoryAllowance()
        {
            if (currentStartupIniFileContents == null)
            {
                throw new Exception("Current config file has not been loaded");
            }

            // read up to the next M character
            int xmx_startIdx = currentStartupIniFileContents.IndexOf("-Xmx");
            // For -Xmx1024M the number starts right after -Xmx and ends before the M, giving
            // "1024". Convert.ToInt32 throws on text that is not a number, which fails the
            // constructor.
            int xmx_endIdx = currentStartupIniFileContents.IndexOf("M", xmx_startIdx + "-Xmx".Length);
            String memorySizeString = currentStartupIniFileContents.Substring(xmx_startIdx + "-Xmx".Length, xmx_endIdx - (xmx_startIdx + "-Xmx".Length));

            currentMemoryAllowance = Convert.ToInt32(memorySizeString);
            initialMemoryAllowance = Convert.ToInt32(memorySizeString);
        }

        private void StoreMemoryAllowance()
        {
            // check if the current file was loaded
            if (currentStartupIniFileContents == null)
            {
                throw new Exception("Current config file has not been loaded");
            }

            // The old token is rebuilt from the last stored value, for example -Xmx1024M replaced
            // by -Xmx2048M, and every identical token is replaced. The stored value then becomes
            // 2048, so a later change can find the new token.
            String oldMemAlloc = "-Xmx" + initialMemoryAllowance + "M";
            String newMemAlloc = "-Xmx" + currentMemoryAllowance + "M";
            currentStartupIniFileContents = currentStartupIniFileContents.Replace(oldMemAlloc, newMemAlloc);

            initialMemoryAllowance = currentMemoryAllowance;
        }

        public Int32 MemoryAllowance
        {
            get { return currentMemoryAllowance; }
            set
            {
                currentMemoryAllowance = value;
                StoreMemoryAllowance();
            }
        }

        public void Save()
        {
            // Overwrites the whole file with the edited text.
            StreamWriter write = new StreamWriter(startup_ini_file_path, false);
            write.Write(currentStartupIniFileContents);
            write.Close();
        }

        /// <summary>
        /// Tries to close iMM using the normal -s argument.
        /// </summary>
        /// <returns>True if the close command was issued, false otherwise.</returns>
        public Boolean tryCloseIMM()
        {
            // The result is true only when the process start did not throw. Whether iMindMap
            // actually closed is left to isiMM10Running's polling.
            Boolean issuedClose = false;

            if (install_dir != null)
            {
                String startupExe = install_dir + Path.DirectorySeparatorChar + STARTUP_EXE_FILENAME;

                if (File.Exists(startupExe))
                {
                    try
                    {
                        System.Diagnostics.Process.Start(startupExe, "-s");
                        issuedClose = true;
                    }
                    catch (Exception e)
                    {
                        // ignore
                    }
                }
            }        

            return issuedClose;
        }
    }
}
