using System;
using System.IO;
using System.Windows;

namespace com.jalnotro.diagnostics.connectors
{
    /// <summary>
    /// Finds the full cache folder and its cache subfolder; either one stays null if it is missing
    /// when the connector is built.
    /// </summary>
    class CacheConnector : AbstractiMindMap10Connector
    {

        private static String FULL_CACHE_DIRECTORY_NAME = "imindmap_cache10";
        private static String CACHE_DIRECTORY_NAME = "imindmap_cache10" + Path.DirectorySeparatorChar + "cache";

        // the state attributes
        private String sub_cache_dir;
        private String full_cache_dir;

        /// <summary>
        /// Constructs a cached connector
        /// </summary>
        public CacheConnector() : base()
        {
            LocateCacheDirectory();
        }


        /// <summary>
        /// Both paths are fixed when the connector is built, so after a full reset a later clear
        /// reports the folder as missing.
        /// </summary>
        private void LocateCacheDirectory()
        {
            // locate the full cache path
            if (Directory.Exists(cache_dir + Path.DirectorySeparatorChar + FULL_CACHE_DIRECTORY_NAME))
            {
                full_cache_dir = cache_dir + Path.DirectorySeparatorChar + FULL_CACHE_DIRECTORY_NAME;
            }

            // locate the subcache path
            if (Directory.Exists(cache_dir + Path.DirectorySeparatorChar + CACHE_DIRECTORY_NAME))
            {
                sub_cache_dir = cache_dir + Path.DirectorySeparatorChar + CACHE_DIRECTORY_NAME;
            }
        }

        /// <summary>
        /// Cleans the cache
        /// </summary>
        /// <param name="fullClear">If the cache should be reset entirely</param>
        public void ClearCache(Boolean fullClear)
        {
            if (fullClear)
            {
                clearFolder(full_cache_dir);
            }
            else
            {
                clearFolder(sub_cache_dir);
            }
        }

        /// <summary>
        /// A null folder fails Directory.Exists and falls through to the "doesn't exist" message;
        /// a deletion error shows its message.
        /// </summary>
        private void clearFolder(String folder)
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                    MessageBox.Show("Cache cleared");
                }
                else
                {
                    MessageBox.Show("The cache folder doesn't exist [ " + folder + " ]");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
