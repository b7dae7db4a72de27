using System;
using System.IO;
using com.jalnotro.diagnostics.connectors;

namespace com.jalnotro.diagnostics.tests
{
    /// <summary>
    /// Test-only connectors: they look for the host's folders under HostRoot, laid out as the host
    /// installs them, instead of the Windows special folders; the real constructors do the rest.
    /// </summary>
    static class HostFolders
    {
        // set by each test before a connector is built, since the base constructor locates the folders
        public static String HostRoot;

        public static String Install
        {
            get { return Path.Combine(HostRoot, "Program Files", "JalnoTro", "iMindMap 10"); }
        }

        public static String Cache
        {
            get { return Path.Combine(HostRoot, "ProgramData", "JalnoTro"); }
        }

        public static String User
        {
            get { return Path.Combine(HostRoot, "User", ".jalnotro"); }
        }
    }

    class TestStartupIniConnector : StartupIniConnector
    {
        protected override void LocateIMMInstallDirectory() { install_dir = HostFolders.Install; }
        protected override void LocateIMMCacheDirectory() { cache_dir = HostFolders.Cache; }
        protected override void LocateIMMUserDirectory() { user_dir = HostFolders.User; }
    }

    class TestLogConnector : LogConnector
    {
        protected override void LocateIMMInstallDirectory() { install_dir = HostFolders.Install; }
        protected override void LocateIMMCacheDirectory() { cache_dir = HostFolders.Cache; }
        protected override void LocateIMMUserDirectory() { user_dir = HostFolders.User; }
    }
}
