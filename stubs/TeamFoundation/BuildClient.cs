// Stand-in for the TFS client API (Microsoft.TeamFoundation.Build.Client): only the members this program calls.
using System;
using System.Collections.Generic;

namespace Microsoft.TeamFoundation.Build.Client
{
    #region Build Server
    /// <summary>
    /// The build service of a collection: builds, definitions, process templates and controllers.
    /// </summary>
    public interface IBuildServer
    {
        IBuildDetailSpec CreateBuildDetailSpec(string teamProject);
        IBuildQueryResult QueryBuilds(IBuildDetailSpec buildDetailSpec);
        IBuildDefinition[] QueryBuildDefinitions(string teamProject);
        IBuildDefinition CreateBuildDefinition(string teamProject);
        IBuildController[] QueryBuildControllers();
    }

    /// <summary>
    /// What QueryBuilds selects within one team project.
    /// </summary>
    public interface IBuildDetailSpec
    {
        string BuildNumber { get; set; }
        QueryOptions QueryOptions { get; set; }
        BuildStatus Status { get; set; }
        string[] InformationTypes { get; set; }
        DateTime MinChangedTime { get; set; }
        int MaxBuildsPerDefinition { get; set; }
        BuildQueryOrder QueryOrder { get; set; }
    }

    /// <summary>
    /// The builds that a query found.
    /// </summary>
    public interface IBuildQueryResult
    {
        IBuildDetail[] Builds { get; }
    }
    #endregion

    #region Builds
    /// <summary>
    /// One build of a definition.
    /// </summary>
    public interface IBuildDetail
    {
        IBuildController BuildController { get; }
        IBuildDefinition BuildDefinition { get; }
        string BuildNumber { get; }
        string RequestedFor { get; }
        string TeamProject { get; }
        DateTime StartTime { get; }
        DateTime FinishTime { get; }
        BuildStatus Status { get; }
        BuildReason Reason { get; }
        bool BuildFinished { get; }
        IBuildInformation Information { get; }
    }

    /// <summary>
    /// The information nodes of a build, or the children of a node.
    /// </summary>
    public interface IBuildInformation
    {
        IList<IBuildInformationNode> GetNodesByType(string type);
    }

    /// <summary>
    /// One information node with its fields and child nodes.
    /// </summary>
    public interface IBuildInformationNode
    {
        IBuildInformation Children { get; }
        Dictionary<string, string> Fields { get; }
    }
    #endregion

    #region Definitions
    /// <summary>
    /// A build definition of a team project.
    /// </summary>
    public interface IBuildDefinition
    {
        string Name { get; set; }
        IBuildController BuildController { get; set; }
        IWorkspaceTemplate Workspace { get; }
        string DefaultDropLocation { get; set; }
        string Description { get; set; }
        IProcessTemplate Process { get; set; }
        string ProcessParameters { get; set; }
        bool Enabled { get; set; }
        void Save();
    }

    /// <summary>
    /// The source mappings of a build definition.
    /// </summary>
    public interface IWorkspaceTemplate
    {
        List<IWorkspaceMapping> Mappings { get; }
        IWorkspaceMapping AddMapping(string serverItem, string localItem, WorkspaceMappingType mappingType, WorkspaceMappingDepth depth);
    }

    /// <summary>
    /// One source mapping of a workspace template.
    /// </summary>
    public interface IWorkspaceMapping
    {
        string ServerItem { get; }
        string LocalItem { get; }
        WorkspaceMappingType MappingType { get; }
        WorkspaceMappingDepth Depth { get; }
    }

    /// <summary>
    /// A build process template of a team project.
    /// </summary>
    public interface IProcessTemplate
    {
    }
    #endregion

    #region Controllers and Agents
    /// <summary>
    /// A build controller with its agents.
    /// </summary>
    public interface IBuildController
    {
        string Name { get; }
        bool Enabled { get; }
        List<IBuildAgent> Agents { get; }
    }

    /// <summary>
    /// A build agent of a controller.
    /// </summary>
    public interface IBuildAgent
    {
        string Name { get; }
        bool Enabled { get; }
    }
    #endregion

    #region Enums
    public enum QueryOptions
    {
        All
    }

    [Flags]
    public enum BuildStatus
    {
        InProgress = 1,
        NotStarted = 2,
        Succeeded = 4,
        Failed = 8,
        All = InProgress | NotStarted | Succeeded | Failed
    }

    public enum BuildQueryOrder
    {
        StartTimeDescending,
        FinishTimeDescending
    }

    public enum BuildReason
    {
        Manual,
        IndividualCI,
        Schedule
    }

    public enum WorkspaceMappingType
    {
        Map,
        Cloak
    }

    public enum WorkspaceMappingDepth
    {
        OneLevel,
        Full
    }
    #endregion
}
