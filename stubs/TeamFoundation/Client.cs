// Stand-in for the TFS client API (Microsoft.TeamFoundation.Client): instead of a server, the collection
// is read from "<name>.xml" beside this assembly, where <name> is the last path segment of its address.
using System;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.TeamFoundation.Client
{
    #region TfsTeamProjectCollection Class
    /// <summary>
    /// A team project collection opened from its data file, e.g. http://localhost:8080/tfs/DefaultCollection
    /// reads DefaultCollection.xml.
    /// </summary>
    public class TfsTeamProjectCollection
    {
        private readonly StandInCollection _collection;

        public TfsTeamProjectCollection(Uri uri)
        {
            var name = Uri.UnescapeDataString(uri.Segments[uri.Segments.Length - 1].TrimEnd('/'));
            var file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(TfsTeamProjectCollection).Assembly.CodeBase).LocalPath), name + ".xml");
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("TFS collection not found: " + file, file);
            }
            _collection = new StandInCollection(XDocument.Load(file).Root, DateTime.Now);
        }

        /// <summary>
        /// Gives the collection's ICommonStructureService or IBuildServer.
        /// </summary>
        public T GetService<T>()
        {
            return (T)(object)_collection;
        }
    }
    #endregion
}
