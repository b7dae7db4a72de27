/*
 * Base class for the connectors that locate an iMindMap 10 installation. The constructor records
 * whether Windows is XP or older, then looks for the install folder, the shared cache folder and
 * the per-user folder. Each lookup sets its field only when the folder exists, so a null field
 * means the folder was not found. Subclasses build their own paths on these fields after the base
 * constructor has run.
 */
using System;
using System.IO;

namespace com.jalnotro.diagnostics.connectors
{
    abstract class AbstractiMindMap10Connector
    {
        #region format_strings

        /// <summary>
        /// Relative names that are joined under Program Files, CommonApplicationData and the user
        /// profile.
        /// </summary>
        protected static string IMINDMAP_INSTALL_COMMON_FOLDER_NAME = "JalnoTro" + Path.DirectorySeparatorChar + "iMindMap 10";
        protected static string IMINDMAP_CACHE_COMMON_FOLDER_NAME = "JalnoTro";
        
        protected static string IMINDMAP_USER_FOLDER_NAME = ".jalnotro";

        #endregion

        // platform specific attributes
        protected Boolean isWindowsXP;

        // located attributes
        protected String install_dir;
        protected String cache_dir;
        protected String user_dir;

        /// <summary>
        /// Constructs a default iMM 10 connector
        /// </summary>
        public AbstractiMindMap10Connector()
        {
            Version version = Environment.OSVersion.Version;
            // Major version 5 covers Windows 2000 and XP. Vista and later report 6 or higher, so
            // they take the non-XP paths.
            isWindowsXP = (version.Major <= 5);

            // import the location(s) to save time
            LocateIMMInstallDirectory();
            LocateIMMCacheDirectory();
            LocateIMMUserDirectory();
        }


        #region accessor_methods

        public Boolean HasLocatedIMMInstallDirectory
        {
            get { return (install_dir != null); }
        }

        public Boolean HasLocatedIMMCacheDirectory
        {
            get { return (cache_dir != null); }
        }

        public Boolean HasLocatedIMMUserDirectory
        {
            get { return (user_dir != null); }
        }

        #endregion

        protected virtual void LocateIMMInstallDirectory()
        {
            // This is the Program Files folder for the running process. For a 32-bit process on
            // 64-bit Windows it is the x86 folder.
            String programFilesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            if (Directory.Exists(programFilesDirectory + Path.DirectorySeparatorChar + IMINDMAP_INSTALL_COMMON_FOLDER_NAME))
            {
                install_dir = programFilesDirectory + Path.DirectorySeparatorChar + IMINDMAP_INSTALL_COMMON_FOLDER_NAME;
            }
        }

        protected virtual void LocateIMMCacheDirectory()
        {
            // common application data folder
            String commonAppDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // On XP, CommonApplicationData sits one level below the folder that holds JalnoTro, so
            // the parent is used instead.
            if (isWindowsXP)
            {
                // get the parent directory
                commonAppDir = Directory.GetParent(commonAppDir).FullName;
            }

            if (Directory.Exists(commonAppDir + Path.DirectorySeparatorChar + IMINDMAP_CACHE_COMMON_FOLDER_NAME))
            {
                cache_dir = commonAppDir + Path.DirectorySeparatorChar + IMINDMAP_CACHE_COMMON_FOLDER_NAME;
            }
        }

        protected virtual void LocateIMMUserDirectory()
        {
            // try locating in the users profile folder
            String userAppDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            if (isWindowsXP)
            {
                // get the parent directory
                userAppDir = Directory.GetParent(userAppDir).FullName;
            }


            // If the .jalnotro folder is missing, user_dir stays null and
            // HasLocatedIMMUserDirectory reports false.
            if (Directory.Exists(userAppDir + Path.DirectorySeparatorChar + IMINDMAP_USER_FOLDER_NAME))
            {
                user_dir = userAppDir + Path.DirectorySeparatorChar + IMINDMAP_USER_FOLDER_NAME;
            }
        }
    }
}
