/*
 * Writes the rows of one SQL query to a text file in the background while the window shows
 * progress. On load the window checks its settings, creates the file, and hands the writer, the
 * connection details and two callbacks to a DelegatedExporter, whose Start runs asynchronously
 * through delegate BeginInvoke. MiddleExport updates row counts, and FinishExport disposes the
 * writer, reports success or the error, and enables the open buttons. Cancel sets the exporter's
 * flag, then CleanUpAndClose waits on EndInvoke before closing, so the writer the two sides share
 * is not disposed while Start still runs.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Data.SqlClient;

namespace AdHocQ
{
    public partial class WindowResultsExport : Window
    {
        /// <summary>
        /// Created in Window_Loaded; Cancel reads its flag.
        /// </summary>
        SendResultsExport.DelegatedExporter myExporter;
        /// <summary>
        /// Delegate and handle kept so EndInvoke can wait for the same asynchronous Start call.
        /// </summary>
        SendResultsExport.StartHandler myStartDel;
        IAsyncResult myAsyncResult;
        StreamWriter myWriter;

        public WindowResultsExport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set before showing; FileName, ConnectionString and Sql must be non-null or the window
        /// closes at once, while ConnectionType is not checked.
        /// </summary>
        public string FileName { get; set; }
        public string ConnectionType { get; set; }
        public string ConnectionString { get; set; }
        public string Sql { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.FileName == null ||
                this.ConnectionString == null ||
                this.Sql == null)
            {
                MessageBox.Show("Window not properly initialized:\n"
                    + "Filename = " + FileName + "\n"
                    + "ConnectionString = " + ConnectionString + "\n"
                    + "Sql = " + Sql);
                this.Close();
                return;
            }

            this.TextBlockSavingTo.Text = "Saving to: " + FileName;
            Stats(0, 0);

            SendResultsExport.MiddleHandler middleDel = new SendResultsExport.MiddleHandler(this.MiddleExport);
            SendResultsExport.FinishHandler finishDel = new SendResultsExport.FinishHandler(this.FinishExport);

            FileInfo fileInfo = new FileInfo(this.FileName);
            // CreateText creates the file or overwrites an existing one.
            myWriter = fileInfo.CreateText();
            // The Dispatcher travels with the callbacks because they update window controls.
            myExporter = new SendResultsExport.DelegatedExporter(this.Dispatcher, middleDel, finishDel,
                this.ConnectionType, this.ConnectionString, this.Sql, myWriter);
            myStartDel = new SendResultsExport.StartHandler(this.myExporter.Start);
            // Start runs on a thread-pool thread, so the window stays responsive during the
            // export.
            myAsyncResult = myStartDel.BeginInvoke(null, null);
        }

        private void MiddleExport(int rows, int rate)
        {
            Stats(rows, rate);
        }

        private void FinishExport(int rows, int rate, string exceptionMessage)
        {
            // Disposed here so the finished file can be opened from the buttons; CleanUpAndClose
            // disposes it again.
            this.myWriter.Dispose();
            Stats(rows, rate);

            CheckBoxSaveWhenComplete.IsEnabled = false;
            LabelSaveWhenComplete.IsEnabled = false;
            ButtonOpen.IsEnabled = true;
            ButtonOpenFolder.IsEnabled = true;
            ButtonCancel.Content = "Close";

            if (!string.IsNullOrEmpty(exceptionMessage))
            {
                TextBlockExportFeedback.Text = exceptionMessage;
                BorderExportFeedback.Style = (Style)(Application.Current.Resources["Border_Feedback_Bad"]);
            }
            else
            {
                TextBlockExportFeedback.Text = "Save Complete";
                BorderExportFeedback.Style = (Style)(Application.Current.Resources["Border_Feedback_Good"]);

                // Auto-close happens only after a successful export, so an error message stays
                // visible.
                if (CheckBoxSaveWhenComplete.IsChecked == true)
                {
                    this.CleanUpAndClose();
                }
            }
        }

        private void Stats(int rows, int rate)
        {
            this.Title = rows + " rows of " + new FileInfo(this.FileName).Name;
            this.TextBlockRowsSaved.Text = "Rows saved: " + rows;
            this.TextBlockSaveRate.Text = "Save rate: " + rate + " rows/second";
        }

        /// <summary>
        /// After FinishExport this button reads Close and runs the same path.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Ask the exporter to stop, then wait for it and close.
            this.myExporter.Cancel = true; 
            this.CleanUpAndClose();
        }

        /// <summary>
        /// EndInvoke blocks until Start returns and rethrows any exception Start threw, so disposal
        /// happens only after the export thread is done.
        /// </summary>
        private void CleanUpAndClose()
        {
            // Call EndInvoke() to allow for clean garbage collection.
            this.myStartDel.EndInvoke(this.myAsyncResult);
            // Be sure to close the file.
            this.myWriter.Dispose();
            // Close the window.
            this.Close();
        }

        private void ButtonOpen_Click(object sender, RoutedEventArgs e)
        {
            // Opens the file with the program associated with its extension.
            Process.Start(this.FileName);
        }

        private void ButtonOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("explorer.exe", new FileInfo(this.FileName).DirectoryName);
        }
    }
}
