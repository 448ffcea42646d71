using System;
using System.Data;
using System.Linq;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using TFSBuild;
using Xunit;

namespace TFSBuildMonitoringTool.Tests
{
    /// <summary>
    /// TFSBuild.Build's jobs, built as the program builds it, on the shipped DefaultCollection.
    /// </summary>
    public class BuildTests
    {
        /// <summary>
        /// The build service of the latest NewBuild, kept so a test can read definitions from the
        /// same in-memory collection that its Build changed.
        /// </summary>
        private IBuildServer _buildServer;

        private Build NewBuild()
        {
            var tfs = new TfsTeamProjectCollection(new Uri("http://localhost:8080/tfs/DefaultCollection"));
            _buildServer = tfs.GetService<IBuildServer>();
            // BuildBuildController is set after construction, as Program.Main sets it.
            return new Build(tfs, tfs.GetService<ICommonStructureService>(), _buildServer) { BuildBuildController = _buildServer.QueryBuildControllers() };
        }

        private static string[] Column(DataSet builds, string name)
        {
            return builds.Tables[0].Rows.Cast<DataRow>().Select(row => row[name].ToString()).ToArray();
        }

        [Fact]
        public void BuildsOnAgent_LeavesOutOlderBuildsAndOrdersByStart()
        {
            var builds = NewBuild().BuildsOnAgent(DateTime.Now.AddDays(-1), "", "");

            Assert.Equal(new[] { "ALM.Nightly_1", "ALM.CI_1", "ALM.CI_2", "ALM.CI_3" }, Column(builds, "Build Number"));
            Assert.Equal(new[] { "---", "BuildAgent1", "BuildAgent2", "BuildAgent1" }, Column(builds, "Agent"));
        }

        [Fact]
        public void BuildsOnAgent_FiltersByAgentPrefixAndControllerIgnoringCase()
        {
            // Both filters are given in a case other than the names in the file: an agent prefix
            // in capitals and a controller name in lower case.
            var builds = NewBuild().BuildsOnAgent(DateTime.Now.AddDays(-10), "BUILDAGENT", "controllera");

            Assert.Equal(new[] { "ALM.CI_0", "ALM.CI_1", "ALM.CI_2", "ALM.CI_3" }, Column(builds, "Build Number"));
        }

        [Fact]
        public void RunningBuilds_ListsQueuedAndRunningBuildsOnly()
        {
            var builds = NewBuild().RunningBuilds();

            Assert.Equal(new[] { "ALM.CI_3", "ALM.Nightly_2", "Payments.CI_2" }, Column(builds, "Build Number"));
            Assert.Equal(new[] { "BuildAgent1", "BuildAgent2", "--- waiting ---" }, Column(builds, "Agent"));
            Assert.Equal(new[] { "ControllerA", "", "ControllerB" }, Column(builds, "Build Controller"));
        }

        [Fact]
        public void BuildsOnAgentAndRunningBuilds_PassOnAFailedQuery()
        {
            // No collection or build server is given here, and both queries are expected to throw;
            // the test asks only that an exception reaches the caller, which BuildMonitorForm's
            // fill turns into a tab title.
            var build = new Build();

            Assert.ThrowsAny<Exception>(() => build.BuildsOnAgent(DateTime.Today, "", ""));
            Assert.ThrowsAny<Exception>(() => build.RunningBuilds());
        }

        [Fact]
        public void CloneBuild_SavesADisabledCopyInTheTargetProject()
        {
            var build = NewBuild();
            // Read before cloning, from the same collection, to compare the copy with.
            var source = _buildServer.QueryBuildDefinitions("ALM").Single(definition => definition.Name == "ALM.CI");

            build.CloneBuild("ALM", "Portal", "ALM.CI", "Portal.CI");

            // Single also checks that Portal held no definition before the clone.
            var copy = _buildServer.QueryBuildDefinitions("Portal").Single();
            Assert.Equal("Portal.CI", copy.Name);
            Assert.False(copy.Enabled);
            // Assert.Same: the copy shares the source's controller and process template objects,
            // while mappings are compared by value.
            Assert.Same(source.BuildController, copy.BuildController);
            Func<IWorkspaceMapping, string> mapping = m => m.ServerItem + ">" + m.LocalItem + ":" + m.MappingType + ":" + m.Depth;
            Assert.Equal(source.Workspace.Mappings.Select(mapping), copy.Workspace.Mappings.Select(mapping));
            Assert.Equal(source.DefaultDropLocation, copy.DefaultDropLocation);
            Assert.Equal(source.Description, copy.Description);
            Assert.Equal(source.ProcessParameters, copy.ProcessParameters);
            Assert.Same(source.Process, copy.Process);
        }

        [Fact]
        public void CloneBuild_KeepsTheNameWithoutANewOneAndRejectsAnUnknownBuild()
        {
            var build = NewBuild();

            build.CloneBuild("ALM", "Payments", "ALM.Nightly", "");

            // Contains rather than Single, since the copy is looked up by the kept name among
            // Payments' own definitions.
            Assert.Contains("ALM.Nightly", _buildServer.QueryBuildDefinitions("Payments").Select(definition => definition.Name));
            var error = Assert.Throws<Exception>(() => build.CloneBuild("ALM", "Portal", "ALM.Missing", "Portal.Missing"));
            Assert.Equal("Provided Build Not Found.", error.Message);
        }

        [Fact]
        public void ControllersAndAgents_GiveTheirNames()
        {
            var build = NewBuild();

            Assert.Equal(new[] { "ControllerA", "ControllerB" }, build.GetBuildControllersName());
            Assert.Equal(new[] { "BuildAgent1", "BuildAgent2", "BuildAgent3" }, build.GetBuildAgentsName());
        }

        [Fact]
        public void ControllersAndAgents_GiveTheirNamesWithStatus()
        {
            var build = NewBuild();

            // Each name is paired with its Status, so the asserts check names, order and status
            // together.
            Assert.Equal(new[] { "ControllerA:True", "ControllerB:True" }, build.GetBuildControllersNameWithStatus().Select(c => c.Name + ":" + c.Status));
            Assert.Equal(new[] { "BuildAgent1:True", "BuildAgent2:True", "BuildAgent3:False" }, build.GetBuildAgentsNameWithStatus().Select(a => a.Name + ":" + a.Status));
        }
    }
}
