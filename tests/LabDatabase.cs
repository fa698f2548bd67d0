using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using SqlServerStandIn;
using Topos.TPDBConnection;
using Xunit;

namespace DraroRel.Data.Tests
{
    /// <summary>The SQL Server stand-in on a free loopback port, with the schema and the example data.</summary>
    public class LabDatabase : IDisposable
    {
        /// <summary>
        /// A fresh GUID in the name gives every fixture its own database file in the temp folder.
        /// </summary>
        private readonly string mDbFile = Path.Combine(Path.GetTempPath(), "draro-tests-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly TdsServer mServer;

        public LabDatabase()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            mServer = new TdsServer(mDbFile, Path.Combine(dir, "Schema.sql"), Path.Combine(dir, "ExampleData.sql"));
            ConnectionString = "Data Source=127.0.0.1," + mServer.Start(0) + ";Initial Catalog=Lab;User ID=lab;Password=lab;Encrypt=false";
        }

        public string ConnectionString { get; private set; }

        public T Connect<T>() where T : BSTier, new()
        {
            T tier = new T();
            // Every call makes a new tier on a new DBConnection, so tests share the database but
            // no tier state.
            tier.Connect(new DBConnection(ConnectionString));
            return tier;
        }

        public void Execute(string sql)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            mServer.Dispose();
            File.Delete(mDbFile);
        }
    }

    /// <summary>
    /// Every test class marked [Collection("Lab")] gets the same LabDatabase instance, and xUnit
    /// runs the tests of one collection one after another.
    /// </summary>
    [CollectionDefinition("Lab")]
    public class LabCollection : ICollectionFixture<LabDatabase>
    {
    }

    /// <summary>Helpers of the tests: saved queries, names in tables, and a user at a dialog.</summary>
    public static class Lab
    {
        public static Stream Saved(ISetupParams setupParams)
        {
            MemoryStream stream = new MemoryStream();
            setupParams.Save(stream);
            // The stream is rewound so that a reader such as AcquireSession starts at the
            // beginning of the saved query.
            stream.Position = 0;
            return stream;
        }

        public static string[] Column(DataSet dataSet, string table, string column)
        {
            // Convert.ToString turns DBNull into an empty string, and a missing table or column
            // throws.
            return dataSet.Tables[table].Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToArray();
        }

        /// <summary>Runs drive on the next dialog of type T that shows; Dialog() rethrows what it threw.</summary>
        public static void OnOpen<T>(Action<T> drive) where T : Form
        {
            // A Windows Forms timer ticks on this thread's message loop, so the driver can run
            // only while show pumps messages, as a modal dialog does; polling every 100 ms waits
            // until a form of type T is visible.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                T form = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible);
                if (form == null)
                    return;
                // The timer stops before drive runs, so the driver runs once even if the form
                // stays open.
                timer.Stop();
                try
                {
                    drive(form);
                }
                catch (Exception ex)
                {
                    // The exception is kept for Dialog, and setting Abort closes the modal form,
                    // so show returns instead of waiting for a user.
                    sFailure = ex;
                    form.DialogResult = DialogResult.Abort;
                }
            };
            // The failure is cleared before the timer starts, so an earlier dialog's failure is
            // not reported again.
            sFailure = null;
            timer.Start();
        }

        /// <summary>
        /// Call this after OnOpen. Once show returns, an exception thrown by the driver is rethrown
        /// here as the inner exception; otherwise show's result is returned.
        /// </summary>
        public static DialogResult Dialog(Func<DialogResult> show)
        {
            DialogResult result = show();
            if (sFailure != null)
                throw new Exception("The dialog's driver failed", sFailure);
            return result;
        }

        /// <summary>
        /// This field is static and shared, so only one OnOpen and Dialog pair can report its
        /// failure at a time.
        /// </summary>
        private static Exception sFailure;

        public static T Find<T>(Control form, string name) where T : Control
        {
            // Searches child controls at every depth. Single throws when the name matches no
            // control or several, and the cast throws when the control is not a T.
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Click(Control form, string button)
        {
            Find<Button>(form, button).PerformClick();
        }

        public static void CheckItems(Control form, string list, bool check, params string[] items)
        {
            CheckedListBox box = Find<CheckedListBox>(form, list);
            // IndexOf gives -1 for an item not in the list, and SetItemChecked then throws, so a
            // misspelled item fails the test.
            foreach (string item in items)
                box.SetItemChecked(box.Items.IndexOf(item), check);
        }

        public static void SelectRows(Control form, string grid, string column, params string[] values)
        {
            DataGridView view = Find<DataGridView>(form, grid);
            // Rows whose cell text is not among values end up deselected as well, so the selection
            // is exactly the listed rows.
            view.ClearSelection();
            foreach (DataGridViewRow row in view.Rows)
                row.Selected = values.Contains(Convert.ToString(row.Cells[column].Value));
        }
    }
}
