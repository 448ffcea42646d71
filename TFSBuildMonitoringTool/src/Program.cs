using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using TFSBuild;

namespace TFSBuildMonitoringTool
{
    #region Program Class
    /// <summary>
    /// Loads the settings, connects to the TFS collection they name and shows the main window.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// args[0] is the settings file; without it, BuildMonitorSettings.xml beside the program is read.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Build build;
            try
            {
                new BuildMonitorSettings(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BuildMonitorSettings.xml"));
                var tfs = new TfsTeamProjectCollection(new Uri(BuildMonitorSettings.Tfsurl));
                var buildServer = tfs.GetService<IBuildServer>();
                build = new Build(tfs, tfs.GetService<ICommonStructureService>(), buildServer);
                build.BuildBuildController = buildServer.QueryBuildControllers();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "TFS Build Monitoring Tool");
                return;
            }

            Application.EnableVisualStyles();
            Application.Run(new BuildMonitorForm(build));
        }
    }
    #endregion
}
