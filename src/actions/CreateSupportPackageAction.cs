using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;

namespace com.jalnotro.diagnostics.actions
{
    static class CreateSupportPackageAction
    {

        private static SaveFileDialog sFD;

        /// <summary>
        /// Failure of the running check is ignored and packaging goes ahead; the preloader is not
        /// consulted here.
        /// </summary>
        public static void runAction(object sender, RoutedEventArgs e)
        {
            // try to determine if iMM is running
            try
            {
                // Returns early when the application cannot be closed, so its log files are not
                // copied while they are still being written.
                if (MainWindow.isiMM10Running())
                {
                    return;
                }
            }
            catch (Exception excep)
            {
            }

            // prompt for a save file name
            String saveFilename = GetSaveFilename();

            // if there is a save file name, start to create an archive of the files
            if (saveFilename == null)
            {
                return;
            }

            // create the archive
            try
            {
                // A fresh connector rescans the folders, so the package holds the log files
                // present at the time of the click.
                connectors.LogConnector connector = new connectors.LogConnector();
                List<String> sourceFiles = connector.LogFiles;
                CreateArchive(saveFilename, sourceFiles);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString(), "Cannot create support package");
            }
        }

        private static String GetSaveFilename()
        {
            String savedFileName = null;

            // The dialog is kept between calls, but the default file name is reset on every call.
            if (sFD == null)
            {
                sFD = new SaveFileDialog();
            }

            // filename defaults
            sFD.FileName = "imindmap10_support_info";
            sFD.DefaultExt = ".zip";
            sFD.Filter = "Zip Files (.zip)|*.zip";

            Nullable<bool> result = sFD.ShowDialog();
            if (result == true)
            {
                savedFileName = sFD.FileName;
            }

            return savedFileName;
        }

        private static void CreateArchive(String outputFile, List<String> files)
        {
            if (files.Count == 0)
            {
                MessageBox.Show("Cannot create support package, there are no log files");
                return;
            }

            // Create overwrites an existing file of the same name; all entries are written
            // together at CommitUpdate, and the file is closed even when that fails.
            ZipFile z = ZipFile.Create(outputFile);
            try
            {
                z.BeginUpdate();
                for (int i = 0; i < files.Count; i++)
                {
                    // convert the filename including paths        
                    String filenameAndPath = "logs" + Path.DirectorySeparatorChar
                        + files[i].Substring(files[i].LastIndexOf("\\") + 1);
                    Console.WriteLine(filenameAndPath);
                    z.Add(files[i], filenameAndPath);
                }    
                z.CommitUpdate();
            }
            finally
            {
                z.Close();
            }
        }

    }
}
