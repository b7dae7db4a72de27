/*
 * Stops the iMindMap 10 preloader while the tool is open, then builds log, startup ini and cache
 * connectors in static fields and loads the memory slider and debug checkbox from them. Handlers
 * send user changes back through those connectors and show any failure in a message box. Before
 * clearing the cache or the logs, isiMM10Running asks a running iMindMap to close and polls for a
 * few seconds before it refuses. Closing the window asks the preloader connector to undo what it
 * changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.ComponentModel;

namespace com.jalnotro.diagnostics
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {

        /// <summary>
        /// These fields are static because the static isiMM10Running, which the support package
        /// action also calls, reads startupIniConnector. Each new MainWindow replaces them.
        /// </summary>
        private static connectors.PreloaderConnector preloaderConnector;
        private static connectors.LogConnector logConnector;
        private static connectors.StartupIniConnector startupIniConnector;
        private static connectors.CacheConnector cacheConnector;

        public MainWindow()
        {
            // If the preloader cannot be stopped, the tool only shows a warning and still builds
            // the window and its connectors.
            try
            {
                // try to stop the preloader if it is running
                RunPreloadChecks();
            }
            catch (Exception e)
            {
                MessageBox.Show(
                    "To use some features of this tool you may need to exit the preloader by right clicking " +
                    "the iMindMap Preloader icon in the system tray and choosing exit.",
                    "Could not stop the iMindMap Preloader"
                );
            }

            // InitialiseDefaults reads the connectors, so it must run after InitialiseConnectors;
            // it is skipped when that step could not make them and queued the shutdown.
            InitializeComponent();
            InitialiseActions();
            InitialiseConnectors();
            if (logConnector != null && startupIniConnector != null)
            {
                InitialiseDefaults();
            }
        }

        private void RunPreloadChecks()
        {
            preloaderConnector = new connectors.PreloaderConnector();
            preloaderConnector.ensurePreloaderNotRunning();
        }

        private void InitialiseActions()
        {
            // create support package
            buttonCreateSupportPackage.Click += new RoutedEventHandler(actions.CreateSupportPackageAction.runAction);
        }
        
        /// <summary>
        /// The connectors are created in order: log, then startup ini, then cache. If a constructor
        /// throws, that connector and every later one stay null. LogConnector throws when the
        /// logger preferences file is missing, and StartupIniConnector throws when the ini file is
        /// missing.
        /// </summary>
        private void InitialiseConnectors()
        {
            try
            {
                // logs connector
                logConnector = new com.jalnotro.diagnostics.connectors.LogConnector();

                // startup ini connector
                startupIniConnector = new connectors.StartupIniConnector();

                // cache connector
                cacheConnector = new connectors.CacheConnector();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                // Exit code 2 marks a failure to find the log preferences or startup ini file;
                // Shutdown is only queued, so the constructor runs on without the defaults.
                Application.Current.Shutdown(2);
            }
        }

        private void InitialiseDefaults()
        {
            // set memory slider based
            memorySlider.Value = startupIniConnector.MemoryAllowance;

            // set debug mode checkbox
            checkBoxLogDebugMode.IsChecked = logConnector.DebugMode;
        }

        //  Event handlers

        #region memory_related

        private void memorySlideButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Convert.ToInt32 rounds the slider's double to the nearest integer, and a .5 goes
                // to the even one, so 1023.5 becomes 1024. The setter only edits the -Xmx text
                // held in memory, so Save is what writes the ini to disk.
                startupIniConnector.MemoryAllowance = Convert.ToInt32(memorySlider.Value);
                startupIniConnector.Save();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        private void memorySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // memAmountLabel is null until the window is initialised
            if (memAmountLabel != null)
            {
                try
                {
                    // The label uses the same rounding as saving, so a value of 2047.6 is shown as
                    // 2048M.
                    memAmountLabel.Content = Convert.ToInt32(memorySlider.Value) + "M";
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message);
                }
            }
        }

        #endregion

        #region cache_related

        private void clearCacheButton_Click(object sender, RoutedEventArgs e)
        {
            // isiMM10Running returns true only after it has shown its own warning, so returning
            // here needs no further message.
            if (isiMM10Running())
            {
                return;
            }

            try
            {
                // When checked, this deletes the whole imindmap_cache10 folder. When unchecked, it
                // deletes only its cache subfolder.
                cacheConnector.ClearCache(checkBoxFullReset.IsChecked.Value);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        #endregion

        #region log_related

        private void clearLogsButton_Click(object sender, RoutedEventArgs e)
        {
            if (isiMM10Running())
            {
                return;
            }

            try
            {
                logConnector.ClearLogs();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        private void logDebugMode_Checked(object sender, RoutedEventArgs e)
        {
            // set the debug mode
            try
            {
                // The DebugMode setter rewrites the logger preferences file at once, so each
                // toggle is saved without a separate save step.
                logConnector.DebugMode = checkBoxLogDebugMode.IsChecked.Value;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        #endregion

        protected override void OnClosing(CancelEventArgs e)
        {
            // This may be null when the PreloaderConnector constructor threw. Otherwise the call
            // recreates a deleted RUNNING file or restarts a stopped preloader.
            if (preloaderConnector != null)
            {
                preloaderConnector.restorePreloaderState();
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Returns false at once when no iMindMap 10 process is found. Otherwise, if tryCloseIMM
        /// could launch the close command, it checks once a second for up to five seconds and
        /// returns false as soon as the process has gone. If the process is still there, the last
        /// check shows the warning and returns true.
        /// </summary>
        public static bool isiMM10Running()
        {
            if (isiMM10Running(false))
            {
                if (startupIniConnector.tryCloseIMM())
                {
                    // give iMM a chance to close
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                        catch (Exception e)
                        {
                        }

                        if (!isiMM10Running(false))
                        {
                            // not running, can continue
                            return false;
                        }
                    }
                }

                // can't close iMM
                return isiMM10Running(true);
            }

            return false;
        }

        /// <summary>
        /// The process name must match exactly, without the .exe suffix, and the comparison is
        /// case-sensitive. An exception while listing processes returns whatever had been found up
        /// to that point.
        /// </summary>
        private static bool isiMM10Running(bool showMessage)
        {
            bool isRunning = false;

            try
            {
                String iMM10Process = "iMindMap 10";
                Process[] processes = Process.GetProcesses();
                foreach (Process p in processes)
                {
                    if (p.ProcessName.Equals(iMM10Process))
                    {
                        isRunning = true;
                        break;
                    }
                }

                if (isRunning & showMessage)
                {
                    MessageBox.Show("Please ensure iMindMap is closed and try this action again in a few seconds", "iMindMap 10 is Running");
                }

                return isRunning;
            }
            catch (Exception e)
            {
                return isRunning;
            }

        }
    }
}
