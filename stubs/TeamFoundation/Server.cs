// Stand-in for the TFS client API (Microsoft.TeamFoundation.Server): only the members this program calls.
namespace Microsoft.TeamFoundation.Server
{
    #region Common Structure Service
    /// <summary>
    /// Lists the team projects of a collection.
    /// </summary>
    public interface ICommonStructureService
    {
        ProjectInfo[] ListProjects();
    }

    /// <summary>
    /// A team project of the collection.
    /// </summary>
    public class ProjectInfo
    {
        public string Name { get; set; }
    }
    #endregion
}
