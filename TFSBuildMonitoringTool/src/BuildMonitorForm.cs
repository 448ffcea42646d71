using System;
using System.Linq;
using System.Windows.Forms;
using TFSBuild;

namespace TFSBuildMonitoringTool
{
    #region BuildMonitorForm Class
    /// <summary>
    /// The main window: one tab of builds, controllers or agents for each view, refreshed by a timer where
    /// the view's settings ask for it.
    /// </summary>
    class BuildMonitorForm : Form
    {
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };

        public BuildMonitorForm(Build build)
        {
            Text = "TFS Build Monitoring Tool - " + BuildMonitorSettings.Tfsurl;
            Width = 1200;
            Height = 600;
            Controls.Add(_tabs);

            AddTab("Builds In Progress", BuildStatisticsInProgressSettings.AutoUpdate, BuildStatisticsInProgressSettings.TimeIntervalInSecond,
                   () => build.RunningBuilds().Tables[0]);
            AddTab("Today's Builds", TodaysBuildStatusSettings.AutoUpdate, TodaysBuildStatusSettings.TimeIntervalInSecond,
                   () => build.BuildsOnAgent(DateTime.Today, "", "").Tables[0]);
            AddTab("Builds By Agent And Controller", BuildStatisticsByAgentAndControllerSettings.AutoUpdate, BuildStatisticsByAgentAndControllerSettings.TimeIntervalInSecond,
                   () => build.BuildsOnAgent(DateTime.Now.AddYears(-BuildStatisticsForAPeriod.Years).AddMonths(-BuildStatisticsForAPeriod.Months)
                                                         .AddDays(-BuildStatisticsForAPeriod.Days), "", "").Tables[0]);
            AddTab("Status Of Agents And Controllers", StatusOfAgentAndControllerSettings.AutoUpdate, StatusOfAgentAndControllerSettings.TimeIntervalInSecond,
                   () => build.GetBuildControllersNameWithStatus().Concat(build.GetBuildAgentsNameWithStatus()).ToList());
        }

        /// <summary>
        /// Adds a tab whose read-only grid is filled from getData when the window opens, and again every
        /// timeIntervalInSecond seconds where autoUpdate is true. A failed fill empties the grid and shows
        /// the error in the tab's title.
        /// </summary>
        private void AddTab(string title, bool autoUpdate, int timeIntervalInSecond, Func<object> getData)
        {
            var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            var tab = new TabPage(title);
            tab.Controls.Add(grid);
            _tabs.TabPages.Add(tab);

            EventHandler fill = (sender, e) =>
            {
                try
                {
                    grid.DataSource = getData();
                    tab.Text = title;
                }
                catch (Exception ex)
                {
                    grid.DataSource = null;
                    tab.Text = title + " - failed: " + ex.Message;
                }
            };
            Load += fill;
            if (autoUpdate)
            {
                var timer = new Timer { Interval = timeIntervalInSecond * 1000 };
                timer.Tick += fill;
                Load += (sender, e) => timer.Start();
            }
        }
    }
    #endregion
}
