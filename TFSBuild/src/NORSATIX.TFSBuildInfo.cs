/*
 * Queries a Team Foundation build server across every team project and returns builds as a single
 * twelve-column DataTable inside a DataSet: finished and running builds on matching agents, or
 * only queued and running builds. BuildsOnAgent gathers builds through GetBuildDetailsFromDate,
 * and both it and RunningBuilds read each build's agent from its activity-tracking nodes with
 * GetBuildAgentName. CloneBuild copies a build definition into another project. The controller and
 * agent listings read only the array given through BuildBuildController, which the three-argument
 * constructor leaves null, so that setter must run before those methods are called.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Server;

namespace TFSBuild
{
    #region Build Class
    public class Build
    {
        private Microsoft.TeamFoundation.Client.TfsTeamProjectCollection _tfs;
        private ICommonStructureService _css;
        private IBuildServer _buildServer;
        private IBuildController[] _buildController;

        /// <summary>
        /// The four properties are write-only, so a parameterless Build is configured by setting
        /// them before any query runs.
        /// </summary>
        public Microsoft.TeamFoundation.Client.TfsTeamProjectCollection BuildTfsCollection
        {
            set { _tfs = value; }            
        }

        public ICommonStructureService BuildCommonStructureService
        {
            set { _css = value; }
        }

        public IBuildServer BuildBuildServer
        {
            set { _buildServer = value; }
        }

        /// <summary>
        /// Holds the controllers enumerated by the four listing methods; until this is set, a
        /// foreach over it throws NullReferenceException.
        /// </summary>
        public IBuildController[] BuildBuildController
        {
            set { _buildController = value; }
        }

        #region Constructors

        public Build(Microsoft.TeamFoundation.Client.TfsTeamProjectCollection tfsCollection, ICommonStructureService cssService, IBuildServer buildServerDetail)
        {
            _tfs = tfsCollection;
            _css = cssService;
            _buildServer = buildServerDetail;
        }

        public Build()
        {
        }

        #endregion

        /// <summary>
        /// Returns one table of builds on agents whose name starts with agentName, started on or
        /// after sinceDate, ordered by start time. An empty or null controllerName means all
        /// controllers. An exception from the query or listing is passed on to the caller.
        /// </summary>
        public DataSet BuildsOnAgent(DateTime sinceDate, string agentName, string controllerName)
        {
            var dsBuilds = new DataSet();
            try
            {
                // Tables.Add() with no name gives the table the DataSet's default name, so callers
                // reach it by index.
                var dtBuildDetails = dsBuilds.Tables.Add();

                // Column order here is also the order of the positional Rows.Add arguments below,
                // so the two must change together.
                dtBuildDetails = GetDataTableColumns(dtBuildDetails);

                var builds = GetBuildDetailsFromDate(sinceDate, agentName);
                var i = 1;

                foreach (var build in builds)
                {
                    var buildAgentName = GetBuildAgentName(build);
                    // GetBuildAgentName falls back to "---", which is three characters, so only a
                    // ReservedAgentName of zero or one character is shown as "--- waiting ---".
                    if (buildAgentName.Length < 2)
                    {
                        buildAgentName = "--- waiting ---";
                    }

                    if (!string.IsNullOrEmpty(controllerName))
                    {
                        // A build with no controller does not match a controller filter. The
                        // comparison ignores case by upper-casing both names.
                        if (build.BuildController == null || build.BuildController.Name.ToUpper() != controllerName.ToUpper())
                        {
                            continue;
                        }
                    }

                    // A build missing any of these five values is left out of the table, but its
                    // number is still used up.
                    if (build.BuildController != null)
                        if (build.BuildDefinition != null)
                            if (build.BuildNumber != null)
                                if (build.RequestedFor != null)
                                    if (build.TeamProject != null)
                                    {
                                        // A build that has not finished has no Ran-Minutes;
                                        // Math.Round keeps three decimals, e.g. 12.34567 becomes
                                        // 12.346.
                                        dtBuildDetails.Rows.Add(i, build.StartTime, build.TeamProject, buildAgentName,
                                                                build.RequestedFor, build.Status, build.BuildNumber,
                                                                build.BuildDefinition.Name,
                                                                build.BuildController.Name,
                                                                build.Reason, build.FinishTime,
                                                                build.BuildFinished ? (object)Math.Round((build.FinishTime - build.StartTime).TotalMinutes, 3) : DBNull.Value);
                                    }
                    // The counter advances for every build that passes the controller filter,
                    // including those dropped by the null checks. For example, if the second build
                    // has no RequestedFor, the rows are numbered 1 and 3.
                    i++;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return dsBuilds;
        }

        #region Common Method

        /// <summary>
        /// Types are fixed per column, so Rows.Add converts or rejects values; Ran-Minutes accepts
        /// DBNull for unfinished builds.
        /// </summary>
        private static DataTable GetDataTableColumns(DataTable dtBuildDetails)
        {
            dtBuildDetails.Columns.Add("Sl No", typeof(int));
            dtBuildDetails.Columns.Add("Run Date", typeof(DateTime));
            dtBuildDetails.Columns.Add("Team Project", typeof(string));
            dtBuildDetails.Columns.Add("Agent", typeof(string));
            dtBuildDetails.Columns.Add("Requested By", typeof(string));
            dtBuildDetails.Columns.Add("Status", typeof(string));
            dtBuildDetails.Columns.Add("Build Number", typeof(string));
            dtBuildDetails.Columns.Add("Build Definition", typeof(string));
            dtBuildDetails.Columns.Add("Build Controller", typeof(string));
            dtBuildDetails.Columns.Add("Build Reason", typeof(string));
            dtBuildDetails.Columns.Add("FinishTime", typeof(DateTime));
            dtBuildDetails.Columns.Add("Ran-Minutes", typeof(double));
            return dtBuildDetails;
        }

        private ReadOnlyCollection<IBuildDetail> GetBuildDetailsFromDate(DateTime fromDate, string agentName)
        {
            // A null agentName throws here, outside the try; an empty one matches every build,
            // because any string starts with "".
            var agentNameInLower = agentName.ToLower();
            try
            {
                // One query runs per team project, so the call count grows with the number of
                // projects.
                ProjectInfo[] projects = _css.ListProjects();
                var build = new IBuildDetailSpec[projects.Length];
                var allBuild = new List<IBuildDetail>();

                for (var i = 0; i < projects.Length; i++)
                {
                    // Prints one progress dot per project to the console.
                    Console.Write(".");
                    build[i] = _buildServer.CreateBuildDetailSpec(projects[i].Name);
                    build[i].BuildNumber = "*";
                    build[i].QueryOptions = QueryOptions.All;
                    build[i].Status = BuildStatus.All;
                    // Requesting these information types is what fills build.Information, which
                    // GetBuildAgentName reads; without them, every build would report "---".
                    build[i].InformationTypes = new[] {"ActivityTracking", "AgentScopeActivityTracking"};
                    // MinChangedTime filters on the server by last change, and the StartTime check
                    // below narrows the result to builds that actually started on or after
                    // fromDate.
                    build[i].MinChangedTime = fromDate;
                    // Only the 100 most recent builds per definition are returned, so older builds
                    // after fromDate can be missing from busy definitions.
                    build[i].MaxBuildsPerDefinition = 100;
                    build[i].QueryOrder = BuildQueryOrder.FinishTimeDescending;
                    var result = _buildServer.QueryBuilds(build[i]);

                    foreach (IBuildDetail b in result.Builds)
                    {
                        if (b.StartTime >= fromDate)
                        {
                            var buildAgentName = GetBuildAgentName(b);
                            // The agent match is a case-insensitive prefix, e.g. "build" matches
                            // "BUILD-AGENT-02".
                            if (buildAgentName.ToLower().StartsWith(agentNameInLower))
                            {
                                allBuild.Add(b);
                            }
                        }
                    }
                }

                // Results arrive per project in finish-time order, and this merges them into a
                // single list ordered by ascending start time; OrderBy is stable, so builds with
                // equal start times keep their gathered order.
                IOrderedEnumerable<IBuildDetail> orderedAllBuild = from buildDetail in allBuild
                                                                   orderby buildDetail.StartTime
                                                                   select buildDetail;

                return new ReadOnlyCollection<IBuildDetail>(orderedAllBuild.ToArray());
            }
            catch(Exception ex)
            {
                // Callers receive a plain Exception that carries only the message text; the
                // original exception type and inner exception are not kept.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads the agent from the first ActivityTracking node and its first
        /// AgentScopeActivityTracking child, returning "---" when either node or the
        /// ReservedAgentName field is absent.
        /// </summary>
        private static string GetBuildAgentName(IBuildDetail build)
        {
            var buildAgentName = "---";
            IList<IBuildInformationNode> actvTrackingNode = build.Information.GetNodesByType("ActivityTracking");
            if (actvTrackingNode.Count > 0)
            {
                IList<IBuildInformationNode> children = actvTrackingNode[0].Children.GetNodesByType("AgentScopeActivityTracking");
                if (children.Count > 0)
                {
                    if (children[0].Fields.ContainsKey("ReservedAgentName"))
                    {
                        buildAgentName = children[0].Fields["ReservedAgentName"];
                    }
                }
            }
            return buildAgentName;
        }

        /// <summary>
        /// Method returns queued and running builds.
        /// </summary>
        public DataSet RunningBuilds()
        {
            var dsBuilds = new DataSet();

            try
            {
                var dtBuildDetails = dsBuilds.Tables.Add();
                dtBuildDetails = GetDataTableColumns(dtBuildDetails);

                var projects = _css.ListProjects();
                var build = new IBuildDetailSpec[projects.Length];

                var i = 1;
                for (var j = 0; j < projects.Length; j++)
                {
                    build[j] = _buildServer.CreateBuildDetailSpec(projects[j].Name);
                    build[j].BuildNumber = "*";
                    build[j].QueryOptions = QueryOptions.All;
                    // The flags combine, so the server returns builds that are either queued or
                    // running.
                    build[j].Status = BuildStatus.InProgress | BuildStatus.NotStarted;
                    build[j].InformationTypes = new[] {"ActivityTracking", "AgentScopeActivityTracking"};
                    // Keeps at most five builds per definition, newest start first, so a
                    // definition with more queued builds shows only five.
                    build[j].MaxBuildsPerDefinition = 5;
                    build[j].QueryOrder = BuildQueryOrder.StartTimeDescending;

                    var result = _buildServer.QueryBuilds(build[j]);
                    foreach (IBuildDetail b in result.Builds)
                    {
                        // The server filter should exclude finished builds already; this check
                        // also drops any that finish between the query and the read.
                        if (b.BuildFinished)//Skip finished builds
                        {
                            continue;
                        }

                        var buildAgentName = GetBuildAgentName(b);
                        if (buildAgentName.Length < 2)
                        {
                            buildAgentName = "--- waiting ---";
                        }

                        // Run Date is passed as a formatted string into a DateTime column, so the
                        // DataTable converts it back; FinishTime and Ran-Minutes are left empty
                        // for these rows, as are Build Definition and Build Controller where the
                        // build has none.
                        dtBuildDetails.Rows.Add(i, b.StartTime.ToString("yyyy.MM.dd HH:mm:ss"), b.TeamProject,
                                                buildAgentName, b.RequestedFor,
                                                b.Status, b.BuildNumber, b.BuildDefinition?.Name, b.BuildController?.Name,
                                                b.Reason);
                        // Unlike BuildsOnAgent, numbering counts only rows actually added, so it
                        // has no gaps.
                        i++;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return dsBuilds;
        }

        public void CloneBuild(string fromTeamProject, string toTeamProject, string buildName, string newBuildName)
        {
            IBuildDefinition[] buildDef = _buildServer.QueryBuildDefinitions(fromTeamProject);
            bool flagForBuildName = false;
            // The name match is exact and case-sensitive; each matching definition produces its
            // own copy.
            foreach (IBuildDefinition build in buildDef.Where(build => build.Name == buildName))
            {
                // Settings not assigned below keep the values that CreateBuildDefinition gives a
                // new definition.
                IBuildDefinition newBuild = _buildServer.CreateBuildDefinition(toTeamProject);
                newBuild.Name = !string.IsNullOrEmpty(newBuildName) ? newBuildName : build.Name;
                newBuild.BuildController = build.BuildController;
                // Workspace mappings are recreated one by one with the same server path, local
                // path, type and depth.
                foreach (IWorkspaceMapping mapping in build.Workspace.Mappings)
                {
                    newBuild.Workspace.AddMapping(mapping.ServerItem, mapping.LocalItem, mapping.MappingType,
                                                  mapping.Depth);
                }
                newBuild.DefaultDropLocation = build.DefaultDropLocation;
                newBuild.Description = build.Description;
                // The copy runs the source definition's process template.
                newBuild.Process = build.Process;
                newBuild.ProcessParameters = build.ProcessParameters;
                // The copy is saved disabled, so it will not be triggered until someone enables
                // it.
                newBuild.Enabled = false;
                newBuild.Save();
                // Set only after Save returns; if Save throws, that exception reaches the caller
                // instead of the not-found error.
                flagForBuildName = true;
            }

            // Reached with the flag still false only when no definition in fromTeamProject has
            // exactly this name.
            if (! flagForBuildName)
            {
                throw new Exception("Provided Build Not Found.");

            }
        }

        /// <summary>
        /// Returns controller names in the order of the array set through BuildBuildController.
        /// </summary>
        public List<string> GetBuildControllersName()
        {
            var listOfBuildControllerNames = new List<string>();
            foreach (var buildController in _buildController)
            {
                listOfBuildControllerNames.Add(buildController.Name);
            }
            return listOfBuildControllerNames;
        }

        /// <summary>
        /// Returns agent names grouped by controller, in the order the controllers appear in the
        /// array and then the order each controller lists its agents.
        /// </summary>
        public List<string> GetBuildAgentsName()
        {
            var listOfAllBuildAgentsName = new List<string>();

            foreach (var buildController in _buildController)
            {
                foreach (var buildAgent in buildController.Agents)
                {
                    listOfAllBuildAgentsName.Add(buildAgent.Name);
                }
            }
            return listOfAllBuildAgentsName;
        }

        /// <summary>
        /// Pairs each controller's name with its Enabled flag, one entry per controller.
        /// </summary>
        public List<BuildControllerAndAgentNamesStatus> GetBuildControllersNameWithStatus()
        {
            var buildControllerStatus = new List<BuildControllerAndAgentNamesStatus>();
            foreach (var buildController in _buildController)
            {
                buildControllerStatus.Add(new BuildControllerAndAgentNamesStatus
                    { Name = buildController.Name, Status = buildController.Enabled });
            }
            return buildControllerStatus;
        }

        /// <summary>
        /// Pairs each agent's name with its Enabled flag, one entry per agent across all
        /// controllers.
        /// </summary>
        public List<BuildControllerAndAgentNamesStatus> GetBuildAgentsNameWithStatus()
        {
            var buildControllerStatus = new List<BuildControllerAndAgentNamesStatus>();

            foreach (var buildController in _buildController)
            {
                foreach (var buildAgent in buildController.Agents)
                {
                    buildControllerStatus.Add(new BuildControllerAndAgentNamesStatus
                        { Name = buildAgent.Name, Status = buildAgent.Enabled });
                }
            }
            return buildControllerStatus;
        }
        #endregion
    }

    #endregion

    #region Other BuildControllerAndAgentNamesStatus Class
    /// <summary>
    /// Shared result type for controllers and agents; Status carries the Enabled flag, so true
    /// means the item is enabled.
    /// </summary>
    public class BuildControllerAndAgentNamesStatus
    {
        public string Name { get; set; }
        public bool Status { get; set; }
    }
    #endregion
}
