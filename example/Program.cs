using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Windows.Forms;
using DraroRel.Data;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;
using Sherpa.SherpaBSTier;
using Topos.ToposExceptions;
using Topos.TPDBConnection;

namespace DraroRel.Example
{
    /// <summary>
    /// The host's part: connects a tier, acquires its session and runs append and refresh.
    /// </summary>
    public static class Program
    {
        private const string Usage = "DraroRel.Example.exe <sample|element|sequence|monitor> [--load FILE] [--save FILE] [--new-samples]";

        [STAThread]
        public static int Main(string[] args)
        {
            // With no arguments the mode is empty, which falls through to the usage text and exit
            // code 2.
            string mode = args.Length > 0 ? args[0] : "";
            string load = Option(args, "--load");
            string save = Option(args, "--save");
            BSTier tier;
            // Monitor mode browses with the sample tier too. Exit codes are 2 for bad usage, 1 for
            // a failure or a cancelled setup, and 0 otherwise.
            if (mode == "sample" || mode == "monitor")
                tier = new BSTSample();
            else if (mode == "element")
                tier = new BSTElement();
            else if (mode == "sequence")
                tier = new BSTSequence();
            else
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            try
            {
                // The config file must hold a "Lab" connection string. Only BSTierException is
                // caught below.
                tier.Connect(new DBConnection(ConfigurationManager.ConnectionStrings["Lab"].ConnectionString));
                Console.WriteLine("Providers: " + string.Join(", ", tier.GetProviderList()));
                try
                {
                    // A failed test ends the run with code 1 before any session is acquired.
                    tier.TestConnection();
                    Console.WriteLine("Test connection: OK");
                }
                catch (BSTierException ex)
                {
                    Console.WriteLine("Test connection failed: " + ex.Message);
                    return 1;
                }

                if (mode == "monitor")
                {
                    // Monitor mode only shows the browser and returns; it acquires no session and
                    // runs no command loop.
                    MonitorBrowserDlg dlg = new MonitorBrowserDlg(tier, tier.SetupParams, new PrintingMonitor());
                    Console.WriteLine("Monitor browser: " + dlg.ShowDialog() + ", changed: " + dlg.GetChangeStatus());
                    return 0;
                }

                // This is set before AcquireSession so the setup starts with the flag on.
                bool newSamples = Array.IndexOf(args, "--new-samples") >= 0;
                if (newSamples)
                    ((BrowserParam)tier.SetupParams).IsRefreshNewSamplesState = true;
                if (load != null)
                {
                    // With --load the session comes from the file, and no cancel result is
                    // checked.
                    using (Stream stream = File.OpenRead(load))
                        tier.AcquireSession(stream);
                    // the loaded query brings params of its own
                    if (newSamples)
                        ((BrowserParam)tier.SetupParams).IsRefreshNewSamplesState = true;
                }
                else if (tier.AcquireSession() != DialogResult.OK)
                {
                    Console.WriteLine("Setup cancelled");
                    return 1;
                }
                Print(tier.SessionData);

                if (save != null)
                {
                    // The params are saved only after a session exists, so the file holds the
                    // query that was actually run. File.Create overwrites an existing file.
                    using (Stream stream = File.Create(save))
                        tier.SaveSetupParams(stream);
                    Console.WriteLine("Query saved to " + save);
                }

                string line;
                // The loop ends at end of input or on "quit". Commands are trimmed and
                // case-sensitive.
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (line.Trim() == "append")
                        Console.WriteLine("Append: " + tier.Append());
                    else if (line.Trim() == "refresh")
                        Console.WriteLine(tier.Refresh() == null ? "Refresh: nothing new" : "Refresh: done");
                    else
                    {
                        Console.WriteLine("Commands: append, refresh, quit");
                        // An unknown command prints the help and skips reprinting the data.
                        continue;
                    }
                    Print(tier.SessionData);
                }
                return 0;
            }
            catch (BSTierException ex)
            {
                Console.WriteLine("Failed: " + ex.Message + (ex.InnerException != null ? ": " + ex.InnerException.Message : ""));
                return 1;
            }
        }

        private static string Option(string[] args, string name)
        {
            int i = Array.IndexOf(args, name);
            // A flag given as the last argument has no value and counts as absent.
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }

        /// <summary>Each table with its row count and first rows, then the relations.</summary>
        public static void Print(DataSet dataSet)
        {
            if (dataSet == null)
            {
                Console.WriteLine("(no data)");
                return;
            }
            foreach (DataTable table in dataSet.Tables)
            {
                Console.WriteLine("Table " + table.TableName + ": " + table.Rows.Count + " rows");
                // At most 3 rows and 8 columns are shown per table.
                for (int i = 0; i < table.Rows.Count && i < 3; i++)
                {
                    string[] cells = new string[Math.Min(8, table.Columns.Count)];
                    for (int c = 0; c < cells.Length; c++)
                        cells[c] = table.Columns[c].ColumnName + "=" + table.Rows[i][c];
                    Console.WriteLine("  " + string.Join(", ", cells));
                }
            }
            foreach (DataRelation rel in dataSet.Relations)
                Console.WriteLine("Relation " + rel.RelationName + ": " + rel.ParentTable.TableName + " -> " + rel.ChildTable.TableName);
        }

        /// <summary>
        /// This stands in for the host's monitor and prints whatever the browser hands over.
        /// </summary>
        private class PrintingMonitor : IMonitorBrowser
        {
            public void MonitorSaveBrParams(DataSet dataSet)
            {
                Console.WriteLine("Monitor was handed:");
                Print(dataSet);
            }
        }
    }
}
