// Stand-in for a TFS collection's services: the team projects, build definitions, builds and controllers
// of one data file, kept in memory while the collection is open and queried as a build service would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Server;

namespace Microsoft.TeamFoundation.Client
{
    #region StandInCollection Class
    /// <summary>
    /// The collection's data and its common structure and build services. Build times in the file are
    /// ages (days.hours:minutes) before the collection is opened.
    /// </summary>
    internal class StandInCollection : ICommonStructureService, IBuildServer
    {
        private readonly List<string> _projects = new List<string>();
        private readonly List<StandInBuildDefinition> _definitions = new List<StandInBuildDefinition>();
        private readonly List<StandInBuildDetail> _builds = new List<StandInBuildDetail>();
        private readonly IBuildController[] _controllers;

        public StandInCollection(XElement collection, DateTime openedAt)
        {
            // Controllers and agents are read once from the file; QueryBuildControllers hands back
            // these same objects in a new array on every call, where the real build service asks
            // the server each time.
            _controllers = collection.Elements("Controller").Select(controller => new StandInBuildController
            {
                Name = (string)controller.Attribute("Name"),
                Enabled = (bool)controller.Attribute("Enabled"),
                Agents = controller.Elements("Agent").Select(agent => (IBuildAgent)new StandInBuildAgent
                {
                    Name = (string)agent.Attribute("Name"),
                    Enabled = (bool)agent.Attribute("Enabled")
                }).ToList()
            }).ToArray<IBuildController>();

            foreach (var project in collection.Elements("TeamProject"))
            {
                var teamProject = (string)project.Attribute("Name");
                _projects.Add(teamProject);

                foreach (var definitionData in project.Elements("Definition"))
                {
                    var definition = new StandInBuildDefinition(_definitions, teamProject)
                    {
                        Name = (string)definitionData.Attribute("Name"),
                        BuildController = _controllers.First(c => c.Name == (string)definitionData.Attribute("Controller")),
                        DefaultDropLocation = (string)definitionData.Attribute("DropLocation"),
                        Description = (string)definitionData.Attribute("Description"),
                        Process = definitionData.Attribute("Process") != null ? new StandInProcessTemplate { ServerPath = (string)definitionData.Attribute("Process") } : null,
                        ProcessParameters = (string)definitionData.Attribute("ProcessParameters"),
                        Enabled = true
                    };
                    foreach (var mapping in definitionData.Elements("Mapping"))
                    {
                        definition.Workspace.AddMapping((string)mapping.Attribute("ServerItem"), (string)mapping.Attribute("LocalItem"),
                            Parse<WorkspaceMappingType>(mapping.Attribute("Type")), Parse<WorkspaceMappingDepth>(mapping.Attribute("Depth")));
                    }
                    definition.Save();
                }

                foreach (var buildData in project.Elements("Build"))
                {
                    var definition = _definitions.First(d => d.TeamProject == teamProject && d.Name == (string)buildData.Attribute("Definition"));
                    var build = new StandInBuildDetail
                    {
                        TeamProject = teamProject,
                        BuildDefinition = definition,
                        // Controller="" names no controller: the build's controller is gone.
                        BuildController = (string)buildData.Attribute("Controller") == "" ? null : definition.BuildController,
                        BuildNumber = (string)buildData.Attribute("Number"),
                        RequestedFor = (string)buildData.Attribute("RequestedFor"),
                        Status = Parse<BuildStatus>(buildData.Attribute("Status")),
                        Reason = Parse<BuildReason>(buildData.Attribute("Reason")),
                        // Absent: no agent information; empty: queued and not yet given an agent.
                        AgentName = (string)buildData.Attribute("Agent"),
                        StartTime = DateTime.MinValue,
                        FinishTime = DateTime.MinValue
                    };
                    if (build.Status != BuildStatus.NotStarted)
                    {
                        // Unlike a server, which records absolute times, the file gives ages:
                        // opened at 12:00 with Started="0.02:30", the build started at 09:30 the
                        // same day. A build that is not started keeps DateTime.MinValue.
                        build.StartTime = openedAt - TimeSpan.Parse((string)buildData.Attribute("Started"), CultureInfo.InvariantCulture);
                    }
                    if (build.BuildFinished)
                    {
                        build.FinishTime = openedAt - TimeSpan.Parse((string)buildData.Attribute("Finished"), CultureInfo.InvariantCulture);
                    }
                    _builds.Add(build);
                }
            }
        }

        private static T Parse<T>(XAttribute attribute)
        {
            return (T)Enum.Parse(typeof(T), (string)attribute);
        }

        #region ICommonStructureService

        public ProjectInfo[] ListProjects()
        {
            return _projects.Select(name => new ProjectInfo { Name = name }).ToArray();
        }

        #endregion

        #region IBuildServer

        public IBuildDetailSpec CreateBuildDetailSpec(string teamProject)
        {
            return new StandInBuildDetailSpec { TeamProject = teamProject };
        }

        /// <summary>
        /// Builds of the spec's team project with a matching number ("*" is any) and status, changed (latest
        /// of start and finish) on or after MinChangedTime, at most MaxBuildsPerDefinition of each
        /// definition in QueryOrder.
        /// </summary>
        public IBuildQueryResult QueryBuilds(IBuildDetailSpec buildDetailSpec)
        {
            var spec = (StandInBuildDetailSpec)buildDetailSpec;
            var matching = _builds.Where(build => build.TeamProject == spec.TeamProject
                                                  && (spec.BuildNumber == "*" || build.BuildNumber == spec.BuildNumber)
                                                  && (build.Status & spec.Status) != 0
                                                  && (build.FinishTime > build.StartTime ? build.FinishTime : build.StartTime) >= spec.MinChangedTime);
            var ordered = spec.QueryOrder == BuildQueryOrder.StartTimeDescending
                              ? matching.OrderByDescending(build => build.StartTime)
                              : matching.OrderByDescending(build => build.FinishTime);
            return new StandInBuildQueryResult
            {
                Builds = ordered.GroupBy(build => build.BuildDefinition)
                                .SelectMany(builds => builds.Take(spec.MaxBuildsPerDefinition))
                                .Select(build => build.WithInformation(spec.InformationTypes ?? new string[0]))
                                .ToArray<IBuildDetail>()
            };
        }

        public IBuildDefinition[] QueryBuildDefinitions(string teamProject)
        {
            return _definitions.Where(definition => definition.TeamProject == teamProject).ToArray<IBuildDefinition>();
        }

        public IBuildDefinition CreateBuildDefinition(string teamProject)
        {
            return new StandInBuildDefinition(_definitions, teamProject);
        }

        public IBuildController[] QueryBuildControllers()
        {
            return _controllers.ToArray();
        }

        #endregion
    }
    #endregion

    #region Builds
    /// <summary>
    /// The selection of a build query.
    /// </summary>
    internal class StandInBuildDetailSpec : IBuildDetailSpec
    {
        public string TeamProject { get; set; }
        public string BuildNumber { get; set; } = "*";
        public QueryOptions QueryOptions { get; set; }
        public BuildStatus Status { get; set; } = BuildStatus.All;
        public string[] InformationTypes { get; set; }
        public DateTime MinChangedTime { get; set; }
        public int MaxBuildsPerDefinition { get; set; } = int.MaxValue;
        public BuildQueryOrder QueryOrder { get; set; }
    }

    /// <summary>
    /// The builds that a query found.
    /// </summary>
    internal class StandInBuildQueryResult : IBuildQueryResult
    {
        public IBuildDetail[] Builds { get; set; }
    }

    /// <summary>
    /// One build; a query hands out a copy carrying the information nodes it asked for.
    /// </summary>
    internal class StandInBuildDetail : IBuildDetail
    {
        public IBuildController BuildController { get; set; }
        public IBuildDefinition BuildDefinition { get; set; }
        public string BuildNumber { get; set; }
        public string RequestedFor { get; set; }
        public string TeamProject { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime FinishTime { get; set; }
        public BuildStatus Status { get; set; }
        public BuildReason Reason { get; set; }
        /// <summary>
        /// A member of this stub only: IBuildDetail has no such property, and WithInformation turns
        /// it into the information nodes through which the agent is read.
        /// </summary>
        public string AgentName { get; set; }
        public IBuildInformation Information { get; private set; }

        public bool BuildFinished
        {
            get { return Status != BuildStatus.InProgress && Status != BuildStatus.NotStarted; }
        }

        /// <summary>
        /// The ActivityTracking node and its AgentScopeActivityTracking child with ReservedAgentName, each
        /// only where asked for and where the build has agent information.
        /// </summary>
        public StandInBuildDetail WithInformation(string[] informationTypes)
        {
            var information = new StandInBuildInformation();
            if (AgentName != null && informationTypes.Contains("ActivityTracking"))
            {
                var activityTracking = new StandInBuildInformationNode { Type = "ActivityTracking" };
                if (informationTypes.Contains("AgentScopeActivityTracking"))
                {
                    var agentScope = new StandInBuildInformationNode { Type = "AgentScopeActivityTracking" };
                    agentScope.Fields["ReservedAgentName"] = AgentName;
                    activityTracking.ChildNodes.Add(agentScope);
                }
                information.Add(activityTracking);
            }
            // A shallow copy: the controller and definition stay the stored objects, shared by
            // every result, where the real service builds new objects for each query.
            var copy = (StandInBuildDetail)MemberwiseClone();
            copy.Information = information;
            return copy;
        }
    }

    /// <summary>
    /// A list of information nodes.
    /// </summary>
    internal class StandInBuildInformation : List<StandInBuildInformationNode>, IBuildInformation
    {
        public IList<IBuildInformationNode> GetNodesByType(string type)
        {
            return this.Where(node => node.Type == type).ToList<IBuildInformationNode>();
        }
    }

    /// <summary>
    /// An information node of a given type.
    /// </summary>
    internal class StandInBuildInformationNode : IBuildInformationNode
    {
        public readonly StandInBuildInformation ChildNodes = new StandInBuildInformation();
        public string Type { get; set; }
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();

        public IBuildInformation Children
        {
            get { return ChildNodes; }
        }
    }
    #endregion

    #region Definitions
    /// <summary>
    /// A build definition; Save adds a new one to its team project.
    /// </summary>
    internal class StandInBuildDefinition : IBuildDefinition
    {
        private readonly List<StandInBuildDefinition> _definitions;

        public StandInBuildDefinition(List<StandInBuildDefinition> definitions, string teamProject)
        {
            _definitions = definitions;
            TeamProject = teamProject;
        }

        public string TeamProject { get; private set; }
        public string Name { get; set; }
        public IBuildController BuildController { get; set; }
        public IWorkspaceTemplate Workspace { get; } = new StandInWorkspaceTemplate();
        public string DefaultDropLocation { get; set; }
        public string Description { get; set; }
        public IProcessTemplate Process { get; set; }
        public string ProcessParameters { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// Only adds to the in-memory list while the collection is open; nothing is written back to
        /// the data file, unlike the real Save, which stores the definition on the server.
        /// </summary>
        public void Save()
        {
            if (!_definitions.Contains(this))
            {
                _definitions.Add(this);
            }
        }
    }

    /// <summary>
    /// The source mappings of a definition.
    /// </summary>
    internal class StandInWorkspaceTemplate : IWorkspaceTemplate
    {
        public List<IWorkspaceMapping> Mappings { get; } = new List<IWorkspaceMapping>();

        public IWorkspaceMapping AddMapping(string serverItem, string localItem, WorkspaceMappingType mappingType, WorkspaceMappingDepth depth)
        {
            var mapping = new StandInWorkspaceMapping { ServerItem = serverItem, LocalItem = localItem, MappingType = mappingType, Depth = depth };
            Mappings.Add(mapping);
            return mapping;
        }
    }

    /// <summary>
    /// One source mapping.
    /// </summary>
    internal class StandInWorkspaceMapping : IWorkspaceMapping
    {
        public string ServerItem { get; set; }
        public string LocalItem { get; set; }
        public WorkspaceMappingType MappingType { get; set; }
        public WorkspaceMappingDepth Depth { get; set; }
    }

    /// <summary>
    /// A process template, known by its server path.
    /// </summary>
    internal class StandInProcessTemplate : IProcessTemplate
    {
        public string ServerPath { get; set; }
    }
    #endregion

    #region Controllers and Agents
    /// <summary>
    /// A build controller.
    /// </summary>
    internal class StandInBuildController : IBuildController
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public List<IBuildAgent> Agents { get; set; }
    }

    /// <summary>
    /// A build agent.
    /// </summary>
    internal class StandInBuildAgent : IBuildAgent
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
    }
    #endregion
}
