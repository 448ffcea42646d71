/*
 * Loads settings files through the BuildMonitorSettings constructor and checks the static
 * properties it leaves set: the shipped file, a missing path, and a file whose second section
 * holds a bad value. Each test sets the shared state itself before asserting, so none depends on
 * another having run first.
 */
using System;
using System.IO;
using Xunit;

namespace TFSBuildMonitoringTool.Tests
{
    /// <summary>
    /// The settings loader, as the program calls it. The settings are static, so these tests stay in this one
    /// class, where they run one after another and no other test runs beside them.
    /// </summary>
    public class BuildMonitorSettingsTests
    {
        [Fact]
        public void ShippedFile_SetsEverySection()
        {
            // The same file Program.Main reads when started without arguments, looked up in the
            // test's base directory.
            new BuildMonitorSettings(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BuildMonitorSettings.xml"));

            Assert.Equal("http://localhost:8080/tfs/DefaultCollection", BuildMonitorSettings.Tfsurl);
            Assert.Equal(new[] { "Succeeded", "Failed", "InProgress", "NotStarted" }, BuildMonitorSettings.BuildsStatus);
            Assert.Equal(new[] { "ControllerA", "ControllerB" }, BuildMonitorSettings.TfsMonitorToolControllersToUpdate);
            Assert.Equal(new[] { "Manual", "IndividualCI", "Schedule" }, BuildMonitorSettings.BuildsReason);
            // Compared in the order Days, Months, Years: a period of seven days.
            Assert.Equal(new[] { 7, 0, 0 }, new[] { BuildStatisticsForAPeriod.Days, BuildStatisticsForAPeriod.Months, BuildStatisticsForAPeriod.Years });
            Assert.False(BuildStatisticsByAgentAndControllerSettings.AutoUpdate);
            Assert.Equal(300, BuildStatisticsByAgentAndControllerSettings.TimeIntervalInSecond);
        }

        [Fact]
        public void MissingFile_Throws()
        {
            Assert.Throws<FileNotFoundException>(() => new BuildMonitorSettings(Path.Combine(Path.GetTempPath(), "no-such-settings.xml")));
        }

        [Fact]
        public void BadValue_ThrowsAndKeepsTheSectionsReadBeforeIt()
        {
            var file = Path.GetTempFileName();
            // "sometimes" is not a boolean, so reading fails in the TodaysBuildStatus section,
            // after TFSServerURL has already been read.
            File.WriteAllText(file, "<Settings><TFSServerURL><Value>http://localhost:8081/tfs/Other</Value></TFSServerURL>" +
                                    "<TodaysBuildStatus><AutoUpdate>sometimes</AutoUpdate><TimeIntervalInSecond>5</TimeIntervalInSecond></TodaysBuildStatus></Settings>");

            var error = Assert.Throws<Exception>(() => new BuildMonitorSettings(file));

            Assert.Equal("Wrong XML file at this location: " + file, error.Message);
            Assert.Equal("http://localhost:8081/tfs/Other", BuildMonitorSettings.Tfsurl);
            File.Delete(file);
        }
    }
}
