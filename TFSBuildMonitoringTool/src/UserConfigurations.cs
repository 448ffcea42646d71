/*
 * Loads a configuration XML file into a DataSet and copies its values into static settings held by
 * several small classes, each of which keeps its default until a load succeeds. The constructor
 * checks that the file exists, reads it, and passes the DataSet to SetConfigurationForBuilds,
 * which walks every table and picks a target by the table's name. All state is static, so each
 * successful construction overwrites the settings for the whole process, and readers see the
 * defaults (auto-update true, 60 seconds, one day) until then. Tables whose names match no case
 * are skipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace TFSBuildMonitoringTool
{
    class BuildMonitorSettings
    {
        /// <summary>
        /// Holds the raw text of the first cell of the TFSServerURL table. It stays empty if no
        /// such table has been read.
        /// </summary>
        public static string Tfsurl
        {
            get { return _tfsurl; }
            set { _tfsurl = value; }
        }

        /// <summary>
        /// Tables are applied in document order, so if a later table fails, the settings from
        /// earlier tables stay written. Any failure during reading or applying is replaced by a
        /// plain Exception that carries only the path.
        /// </summary>
        public BuildMonitorSettings(String xmlFileLocation) // This constructor will have file location. 
        {
            // ReadXml infers the tables from the file's element structure and names each table
            // after its element. Those table names are what the switch below matches.
            DataSet XMLdata = new DataSet();

            if (System.IO.File.Exists(xmlFileLocation))
            {
                try
                {
                    XMLdata.ReadXml(xmlFileLocation);
                    SetConfigurationForBuilds(XMLdata);
                }
                catch (Exception)
                {
                    throw new Exception("Wrong XML file at this location: " + xmlFileLocation);
                }
            }
            else
                throw new FileNotFoundException("The XML file for configuration not found at location: " + xmlFileLocation);


        }

        /// <summary>
        /// Only the first row of each table is read. A null DataSet throws ArgumentNullException. A
        /// table with no rows throws when Rows[0] is accessed.
        /// </summary>
        private static void SetConfigurationForBuilds(System.Data.DataSet xmldataset)
        {
            if (xmldataset != null)
            {
                // The way the XML is created, based on the requirement there will be tables. 
                // Depends on the table available - XML will be read and get configuration details. 

                int noOfTable = xmldataset.Tables.Count;

                for (int table = 0; table < noOfTable; table++)
                {

                    // The pair is reset on every pass, so values never carry over from the
                    // previous table.
                    string autoupdate = string.Empty;
                    string timeinterval = string.Empty;

                    try
                    {
                        // Column 0 is taken as the auto-update flag and column 1 as the interval.
                        // For example, a row of "true" and "30" gives AutoUpdate true and an
                        // interval of 30. A one-column table leaves both strings empty, so
                        // Boolean.Parse throws if its name matches one of the six paired cases.
                        if (xmldataset.Tables[table].Columns.Count > 1)
                        {
                            autoupdate = xmldataset.Tables[table].Rows[0][0].ToString();
                            timeinterval = xmldataset.Tables[table].Rows[0][1].ToString();
                        }


                        // Names are matched exactly and case-sensitively. A table named
                        // "buildsjob" falls through to the default case.
                        switch (xmldataset.Tables[table].TableName)
                        {
                            case "BuildStatisticsInProgress":
                                // Boolean.Parse accepts only "True" or "False", ignoring case and
                                // surrounding whitespace. Text such as "yes" or "1" throws
                                // FormatException.
                                BuildStatisticsInProgressSettings.AutoUpdate = Boolean.Parse(autoupdate);
                                BuildStatisticsInProgressSettings.TimeIntervalInSecond = int.Parse(timeinterval);
                                break;
                            case "StatusOfAgentAndController":
                                StatusOfAgentAndControllerSettings.AutoUpdate = Boolean.Parse(autoupdate);
                                StatusOfAgentAndControllerSettings.TimeIntervalInSecond = int.Parse(timeinterval);
                                break;
                            case "TodaysBuildStatus":
                                TodaysBuildStatusSettings.AutoUpdate = Boolean.Parse(autoupdate);
                                TodaysBuildStatusSettings.TimeIntervalInSecond = int.Parse(timeinterval);
                                break;
                            case "BuildStatisticsByBuildReason":
                                BuildStatisticsByBuildReasonSettings.AutoUpdate = Boolean.Parse(autoupdate);
                                BuildStatisticsByBuildReasonSettings.TimeIntervalInSecond = int.Parse(timeinterval);
                                break;
                            case "BuildStatisticsByAgentAndController":
                                BuildStatisticsByAgentAndControllerSettings.AutoUpdate = Boolean.Parse(autoupdate);
                                BuildStatisticsByAgentAndControllerSettings.TimeIntervalInSecond = int.Parse(timeinterval);
                                break;
                            case "BuildsJob":
                                BuildsJobSettings.AutoUpdate = Boolean.Parse(autoupdate);
                                BuildsJobSettings.TimeIntervalInSecond = int.Parse(timeinterval);
                                break;
                            case "BuildsStatus":
                                // The list is cleared first, so a second load replaces its
                                // contents instead of appending to them. For example, "Succeeded,
                                // Failed" becomes two entries, "Succeeded" and "Failed". An empty
                                // item in "a,,b" is kept as an empty string.
                                BuildsStatus.Clear();
                                foreach (String buildState in xmldataset.Tables[table].Rows[0][0].ToString().Split(','))
                                {
                                    BuildsStatus.Add(buildState.Trim());
                                }

                                break;
                            case "TfsMonitorToolControllersToUpdate":
                                // The same comma-split rule applies here. Clearing first keeps
                                // reloads from duplicating names.
                                TfsMonitorToolControllersToUpdate.Clear();
                                foreach (String tfsToolControllerToUpdate in xmldataset.Tables[table].Rows[0][0].ToString().Split(','))
                                {
                                    TfsMonitorToolControllersToUpdate.Add(tfsToolControllerToUpdate.Trim());
                                }

                                break;
                            case "BuildReason":
                                // This reads a table named BuildReason but fills the list named
                                // BuildsReason.
                                BuildsReason.Clear();
                                foreach (String buildReasonState in xmldataset.Tables[table].Rows[0][0].ToString().Split(','))
                                {
                                    BuildsReason.Add(buildReasonState.Trim());
                                }
                                break;
                            case "BuildStatisticsToGet":
                                // The three columns are read positionally as days, months and
                                // years. For example, "7", "0", "0" sets the period to 7 days. The
                                // values are not range-checked, so negative numbers are stored as
                                // given.
                                Int32  daysToGet = Int32.Parse(xmldataset.Tables[table].Rows[0][0].ToString());
                                Int32 monthToGet = Int32.Parse(xmldataset.Tables[table].Rows[0][1].ToString());
                                Int32 yearsToGet = Int32.Parse(xmldataset.Tables[table].Rows[0][2].ToString());
                                BuildStatisticsForAPeriod.Days = daysToGet;
                                BuildStatisticsForAPeriod.Months = monthToGet;
                                BuildStatisticsForAPeriod.Years = yearsToGet;

                                break;
                            case "TFSServerURL":
                                Tfsurl = xmldataset.Tables[table].Rows[0][0].ToString();
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the message survives this rethrow, and the constructor's catch then
                        // replaces it with the path message.
                        throw new Exception(ex.Message);
                    }

                }

            }
            else
                throw new ArgumentNullException("The XML Settings file not having any values!");
        }

        /// <summary>
        /// These lists are public, mutable and shared. They stay empty until their tables are read.
        /// </summary>
        public static List<string> BuildsStatus = new List<string>();
        public static List<string> TfsMonitorToolControllersToUpdate = new List<string>();
        public static List<string> BuildsReason = new List<string>();
        private static string _tfsurl = string.Empty;


    }

    /// <summary>
    /// Holds the BuildsJob table's flag and interval. Until that table is loaded, the defaults are
    /// true and 60.
    /// </summary>
    class BuildsJobSettings
    {
        private static bool BuildsJobAutoUpdate = true;

        private static int BuildsJobTimeIntervalInSecond = 60;

        public static bool AutoUpdate
        {
            get { return BuildsJobAutoUpdate; }
            set { BuildsJobAutoUpdate = value; }
        }

        public static int TimeIntervalInSecond
        {
            get { return BuildsJobTimeIntervalInSecond; }
            set { BuildsJobTimeIntervalInSecond = value; }
        }
    }

    /// <summary>
    /// Filled from the BuildStatisticsByAgentAndController table. Until that table is loaded, the
    /// defaults are true and 60.
    /// </summary>
    class BuildStatisticsByAgentAndControllerSettings
    {
        private static bool BuildStatisticsByAgentAndControllerAutoUpdate = true;

        private static int BuildStatisticsByAgentAndControllerTimeIntervalInSecond = 60;

        public static bool AutoUpdate
        {
            get { return BuildStatisticsByAgentAndControllerAutoUpdate; }
            set { BuildStatisticsByAgentAndControllerAutoUpdate = value; }
        }

        public static int TimeIntervalInSecond
        {
            get { return BuildStatisticsByAgentAndControllerTimeIntervalInSecond; }
            set { BuildStatisticsByAgentAndControllerTimeIntervalInSecond = value; }
        }
    }

    /// <summary>
    /// Filled from the BuildStatisticsByBuildReason table. Until that table is loaded, the defaults
    /// are true and 60.
    /// </summary>
    class BuildStatisticsByBuildReasonSettings
    {
        private static bool BuildStatisticsByBuildReasonAutoUpdate = true;

        private static int BuildStatisticsByBuildReasonTimeIntervalInSecond = 60;

        public static bool AutoUpdate
        {
            get { return BuildStatisticsByBuildReasonAutoUpdate; }
            set { BuildStatisticsByBuildReasonAutoUpdate = value; }
        }

        public static int TimeIntervalInSecond
        {
            get { return BuildStatisticsByBuildReasonTimeIntervalInSecond; }
            set { BuildStatisticsByBuildReasonTimeIntervalInSecond = value; }
        }
    }

    /// <summary>
    /// Filled from the BuildStatisticsInProgress table. Unlike its siblings, this class is declared
    /// public.
    /// </summary>
    public class BuildStatisticsInProgressSettings
    {
        private static bool InProgressAutoUpdate = true;

        private static int InProgressTimeIntervalInSecond = 60;

        public static bool AutoUpdate
        {
            get { return InProgressAutoUpdate; }
            set { InProgressAutoUpdate = value; }
        }
        public static int TimeIntervalInSecond
        {
            get { return InProgressTimeIntervalInSecond; }
            set { InProgressTimeIntervalInSecond = value; }
        }
    }


    /// <summary>
    /// Until the BuildStatisticsToGet table is loaded, the period defaults to 1 day, 0 months and 0
    /// years. Each loaded value overwrites its default independently of the other two.
    /// </summary>
    class BuildStatisticsForAPeriod
    {

        private static int Day = 1;
        private static int Month = 0;
        private static int Year = 0;


        public static int Days
        {
            get { return Day; }
            set { Day = value; }
        }

        public static int Months
        {
            get { return Month; }
            set { Month = value; }
        }

        public static int Years
        {
            get { return Year; }
            set { Year = value; }
        }
    }

    /// <summary>
    /// Filled from the StatusOfAgentAndController table. Until that table is loaded, the defaults
    /// are true and 60.
    /// </summary>
    class StatusOfAgentAndControllerSettings
    {
        private static bool StatusOfAgentAndControllerAutoUpdate = true;

        private static int StatusOfAgentAndControllerTimeIntervalInSecond = 60;

        public static bool AutoUpdate
        {
            get { return StatusOfAgentAndControllerAutoUpdate; }
            set { StatusOfAgentAndControllerAutoUpdate = value; }
        }

        public static int TimeIntervalInSecond
        {
            get { return StatusOfAgentAndControllerTimeIntervalInSecond; }
            set { StatusOfAgentAndControllerTimeIntervalInSecond = value; }
        }
    }

    /// <summary>
    /// Filled from the TodaysBuildStatus table. Until that table is loaded, the defaults are true
    /// and 60.
    /// </summary>
    class TodaysBuildStatusSettings
    {
        private static bool TodaysBuildStatusAutoUpdate = true;

        private static int TodaysBuildStatusTimeIntervalInSecond = 60;

        public static bool AutoUpdate
        {
            get { return TodaysBuildStatusAutoUpdate; }
            set { TodaysBuildStatusAutoUpdate = value; }
        }

        public static int TimeIntervalInSecond
        {
            get { return TodaysBuildStatusTimeIntervalInSecond; }
            set { TodaysBuildStatusTimeIntervalInSecond = value; }
        }
    }

}
