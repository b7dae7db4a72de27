/*
 * Tests the startup-ini and log connectors against real files in a temporary folder tree instead
 * of the host's own install. The constructor points HostFolders at a fresh temporary root, creates
 * the install, cache and user folders, and writes a startup ini and a logger properties file. The
 * test connectors then look for their folders there. xUnit builds a new instance for each test, so
 * each test starts from these same files, and Dispose removes the tree afterwards.
 */
using System;
using System.IO;
using Xunit;
using com.jalnotro.diagnostics.connectors;

namespace com.jalnotro.diagnostics.tests
{
    /// <summary>
    /// The jobs that run here, through the real connectors on a temporary copy of the host's folders.
    /// </summary>
    public class ConnectorTests : IDisposable
    {
        private String iniFile;
        private String loggerFile;
        private String logDir;

        public ConnectorTests()
        {
            // HostRoot must be set first, because the paths below and the test connectors' locate
            // methods all build on it.
            HostFolders.HostRoot = Directory.CreateTempSubdirectory().FullName;
            iniFile = Path.Combine(HostFolders.Install, "iMindMap 10.ini");
            loggerFile = Path.Combine(HostFolders.Install, "configurations", "services", "org.ops4j.pax.logging.properties");
            logDir = Path.Combine(HostFolders.Cache, "imindmap_cache10", "logs");
            Directory.CreateDirectory(Path.GetDirectoryName(loggerFile));
            Directory.CreateDirectory(logDir);
            Directory.CreateDirectory(HostFolders.User);
            // The -Xmx1024M line is where the first MemoryAllowance test reads 1024 from.
            File.WriteAllText(iniFile, "-vm\njre\\bin\\javaw.exe\n-vmargs\n-Xms128M\n-Xmx1024M\n");
            // WARN and 512KB are the normal values that the debug test expects to get back after
            // turning debug mode off.
            File.WriteAllText(loggerFile, "log4j.rootLogger=WARN, FILE\nlog4j.appender.FILE=org.apache.log4j.RollingFileAppender\n"
                + "log4j.appender.FILE.MaxFileSize=512KB\n");
        }

        public void Dispose()
        {
            // Recursive delete, so log files that a test adds are removed along with the folders.
            Directory.Delete(HostFolders.HostRoot, true);
        }

        [Fact]
        public void MemoryAllowanceLoadsAndSavesTheXmxValue()
        {
            StartupIniConnector connector = new TestStartupIniConnector();
            Assert.Equal(1024, connector.MemoryAllowance);

            connector.MemoryAllowance = 768;
            connector.Save();
            // Comparing the whole file shows that Save changes only the -Xmx value and keeps every
            // other line as it was.
            Assert.Equal("-vm\njre\\bin\\javaw.exe\n-vmargs\n-Xms128M\n-Xmx768M\n", File.ReadAllText(iniFile));

            connector.MemoryAllowance = 1536;
            connector.Save();
            Assert.Contains("-Xmx1536M", File.ReadAllText(iniFile));
            // A new connector reads the saved file again, which shows that the value was written
            // out.
            Assert.Equal(1536, new TestStartupIniConnector().MemoryAllowance);
        }

        [Fact]
        public void DebugModeRewritesRootLoggerAndMaxFileSize()
        {
            LogConnector connector = new TestLogConnector();
            Assert.False(connector.DebugMode);

            // No Save call follows, so the setter must write the file straight away.
            connector.DebugMode = true;
            String debug = File.ReadAllText(loggerFile);
            Assert.Contains("log4j.rootLogger=DEBUG, FILE", debug);
            Assert.Contains("log4j.appender.FILE.MaxFileSize=4096KB", debug);
            Assert.True(new TestLogConnector().DebugMode);

            connector.DebugMode = false;
            String normal = File.ReadAllText(loggerFile);
            Assert.Contains("log4j.rootLogger=WARN, FILE", normal);
            Assert.Contains("log4j.appender.FILE.MaxFileSize=512KB", normal);
        }

        [Fact]
        public void LogFilesListsTheLogsFolderOnEachRead()
        {
            File.WriteAllText(Path.Combine(logDir, "imindmap.log"), "log");
            LogConnector connector = new TestLogConnector();
            Assert.Equal(new[] { Path.Combine(logDir, "imindmap.log") }, connector.LogFiles);

            File.WriteAllText(Path.Combine(logDir, "imindmap.log.1"), "older log");
            // The same instance now reports two files, so the logs folder is listed again on each
            // read.
            Assert.Equal(2, connector.LogFiles.Count);
        }

        [Fact]
        public void ConnectorsThrowWhenTheHostsFilesAreMissing()
        {
            // Without an -Xmx line, building the connector fails with some exception.
            File.WriteAllText(iniFile, "-vmargs\n-Xms128M\n");
            Assert.ThrowsAny<Exception>(() => new TestStartupIniConnector());

            File.Delete(iniFile);
            Assert.Equal("Unable to find startup ini file",
                Assert.Throws<Exception>(() => new TestStartupIniConnector()).Message);

            File.Delete(loggerFile);
            Assert.Equal("Could not load logger preferences file",
                Assert.Throws<Exception>(() => new TestLogConnector()).Message);
        }
    }
}
