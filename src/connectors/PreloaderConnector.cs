using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace com.jalnotro.diagnostics.connectors
{
    /// <summary>
    /// Pauses the preloader while the tool runs and restores it on close, either by recreating its
    /// RUNNING file or by starting it again.
    /// </summary>
    class PreloaderConnector : AbstractiMindMap10Connector
    {

        #region format_strings

        private static String PRELOAD_SUB_DIRECTORY = "imindmap10" + Path.DirectorySeparatorChar + "preload";
        private static String PRELOADER_EXE_NAME = "iMindMap10_Preloader.exe";
        private static String RUNNING_FILE_NAME = "RUNNING";

        #endregion
        
        // located attributes
        private String preload_dir;
        private String preloader_exe;

        // states maintained
        private String deleted_running_file;
        private Boolean preloader_stopped = false;

        /// <summary>
        /// Constructs a default preload connector
        /// </summary>
        public PreloaderConnector() : base()
        {
            LocatePreloadDirectory();
        }

        private void LocatePreloadDirectory()
        {
            // try locating in the users profile folder
            String preloadDir = user_dir + Path.DirectorySeparatorChar + PRELOAD_SUB_DIRECTORY;

            if(Directory.Exists(preloadDir))
            {
                preload_dir = preloadDir;
                preloader_exe = preload_dir + Path.DirectorySeparatorChar + PRELOADER_EXE_NAME;
            }
            else
            {
                if (isPreloaderProcessRunning())
                {
                    MessageBox.Show("To use some features of this tool you may need to exit the preloader by right clicking " +
                        "the iMindMap Preloader icon in the system tray and choosing exit.", "iMindMap Preloader is Running");
                }
            }
        }

        public void ensurePreloaderNotRunning()
        {
            // A null preloader_exe makes File.Exists false, so nothing is tried when the preload
            // folder was not found.
            if (File.Exists(preloader_exe))
            {
                if (isPreloaderProcessRunning())
                {
                    disablePreloader();
                }
            }
        }

        private Boolean isPreloaderProcessRunning()
        {
            String processName = "iMindMap10_Preloader";
            Process[] processes = Process.GetProcesses();
            foreach (Process p in processes)
            {
                if (p.ProcessName.Equals(processName))
                {
                    return true;
                }
            }

            return false;
        }

        private void disablePreloader()
        {
            // Removing RUNNING is tried first; the process is only asked to stop with "-s" when
            // that fails.
            if (!removeRunningFile())
            {
                // if the running file could not be removed try to close it
                stopPreloader();
            }
        }

        private Boolean removeRunningFile()
        {
            // construct a candidate filename 
            String candidate_file = preload_dir + Path.DirectorySeparatorChar + RUNNING_FILE_NAME;

            // check for the file
            if (File.Exists(candidate_file))
            {
                try
                {
                    File.Delete(candidate_file);
                    // The file is checked again after deletion, because the delete may not have
                    // taken effect at once.
                    if (File.Exists(candidate_file))
                    {
                        return false;
                    }
                    else
                    {
                        // we can restore this file to the previous state
                        deleted_running_file = candidate_file;
                        return true;
                    }
                }
                catch (Exception e)
                {
                }
            }

            return false;
        }

        private void stopPreloader()
        {
            // start the process with the closing argument
            try
            {
                Process.Start(preloader_exe, "-s");
                this.preloader_stopped = true;
            }
            catch (Exception e)
            {
                // ignore
            }
        }

        public void restorePreloaderState()
        {
            // check if we deleted a running file earlier on
            if (deleted_running_file != null)
            {
                if (!File.Exists(deleted_running_file))
                {
                    // The handle is closed at once, so the recreated file is not held open.
                    FileStream restore = File.Create(deleted_running_file);
                    restore.Close();
                }
            }

            // check if we stopped the preloader, if so start it again
            if (this.preloader_stopped)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // The program name is resolved against preload_dir through the working directory;
                // it starts without the "-s" argument used to stop it.
                startInfo.FileName = PRELOADER_EXE_NAME;
                startInfo.WorkingDirectory = preload_dir;
                System.Diagnostics.Process.Start(startInfo);
            }
        }
    }
}
