/*
 * Looks up an ID in a log file with two passes over its lines, each through a fresh
 * ReverseStreamReader, and deletes the file afterwards. The first pass takes the first line
 * starting with "ID:" whose rest parses as a positive int. Only if that finds nothing does the
 * second pass search for the SetDyngateIDforSession marker. The result is true when either pass
 * filled teamViewerID.
 */
using System;
using System.IO;

namespace dradaria.agent.framework.util
{
    public class TeamViewerHelper
    {
        private const string stringID = "ID:";
        private const string stringSetDyngateID = "SetDyngateIDforSession() id=";
        public static bool GetTeamviewerVersionID(string teamViewerLogFile, out string teamViewerID)
        {
            bool isFound = false;
            string line = "";
            teamViewerID = "";
            string teamViewerID1 = "";
            // OpenOrCreate means a missing file is created empty, so both passes read nothing and
            // the method returns false.
            using (ReverseStreamReader srTeamViewerLog = new ReverseStreamReader(File.Open(teamViewerLogFile, FileMode.OpenOrCreate)))
            {
                while ((line = srTeamViewerLog.ReadLine()) != null)
                {
                    if (line.IndexOf(stringID) == 0)
                    {
                        // E.g. "ID: 123456789" gives "123456789"; a value that is zero or
                        // overflows int parses to 0, and the line is skipped.
                        teamViewerID1 = line.Substring(stringID.Length).Trim();
                        int teamviewerIDInt = 0;
                        int.TryParse(teamViewerID1, out teamviewerIDInt);
                        if (teamviewerIDInt > 0)
                        {
                            teamViewerID = teamViewerID1;
                            isFound = true;
                            break;
                        }
                    }
                }
            }

            if (!isFound)
            {
                using (ReverseStreamReader srTeamViewerLog = new ReverseStreamReader(File.Open(teamViewerLogFile, FileMode.OpenOrCreate)))
                {
                    while ((line = srTeamViewerLog.ReadLine()) != null)
                    {
                        int indexID = line.IndexOf(stringSetDyngateID);
                        if (indexID != -1)
                        {
                            // E.g. "x SetDyngateIDforSession() id=987654321 y" keeps "987654321"
                            // after trimming and cutting at the first space.
                            teamViewerID1 = line.Substring(indexID + stringSetDyngateID.Length).Trim();
                            indexID = teamViewerID1.IndexOf(' ');
                            if (indexID != -1)
                            {
                                teamViewerID1 = teamViewerID1.Substring(0, indexID);
                            }

                            int teamviewerIDInt = 0;
                            int.TryParse(teamViewerID1, out teamviewerIDInt);
                            if (teamviewerIDInt > 0)
                            {
                                teamViewerID = teamViewerID1;
                                break;
                            }
                        }
                    }
                }
            }
            // Runs whether or not an ID was found. The second pass leaves isFound false, so the
            // return checks the string instead.
            File.Delete(teamViewerLogFile);
            return !String.IsNullOrEmpty(teamViewerID);
        }
    }
}
