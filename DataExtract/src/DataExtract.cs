/*
 * Runs a Windows Forms export tool. Main reads key=value form text from an ini file, stops if
 * fewer than ten entries load, and refuses to start while a process with one of three name
 * prefixes is running. Otherwise it shows a login dialog and, on OK, runs the main form with the
 * login's output hash and the same text dictionary. StatusWindow is a fixed-size progress dialog
 * captioned from that dictionary: a caller sets the total, pushes counts and polls Cancelled to
 * learn that Cancel was pressed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Elralin.Logging;
using TelbeDor;
using ElralinUtil;
using Elralin.Norlib;

// Text exporting app for Elralin DB tables

namespace Data_Extract
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            #region Load Form Text

            bool canStart = true;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string processName;

            //Read form text from file
            Dictionary<string,string> FormText = new Dictionary<string,string>();
            // The path is built from the current working directory, not the executable's folder.
            // Started elsewhere, the file is not found, the dictionary stays empty and the count
            // check below ends the program.
            string formtextfile = Directory.GetCurrentDirectory() + "\\Resources\\ExtractText.ini";
            try
            {
                if (File.Exists(formtextfile)) 
                {
                    using (StreamReader sr = new StreamReader(formtextfile))
                    {
                        while (!sr.EndOfStream) 
                        {
                            string line = sr.ReadLine();
                            // Keeps lines longer than three characters that do not start with '#'
                            // and have '=' after the first character. Only the first two split
                            // parts are used, so "A=b=c" stores "b". A repeated key makes Add
                            // throw, which the catch below turns into an exit.
                            if ((line.Length > 3) && (line[0] != '#') && (line.IndexOf('=') > 0)) 
                            {
                                string[] words = line.Split('=');
                                FormText.Add(words[0],words[1]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) 
            {
                Logger.LogAppMessage("Exception loading form text: " + ex.Message, true);
                MessageBox.Show("Exception loading form text. Exiting.","Resource Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
                Application.Exit();
                return;
            }

            //Something must have gone wrong above if resources are missing
            if (FormText.Count < 10) 
            {
                // A missing file throws nothing, so it lands here with zero entries. Ten entries
                // do not guarantee that any particular key used later exists.
                Logger.LogAppMessage("Error loading form text. Exiting.", true);
                MessageBox.Show("Error loading form text. Exiting.","Missing Resources",MessageBoxButtons.OK,MessageBoxIcon.Error);
                Application.Exit();
                return;
            }

            #endregion

            #region CLOSE OTHER SEPARATE APPS

            // CLOSE ANY OTHER SEPARATE APPS if accidentally running (i.e. Illuminatus, Tools, DataExtract)
            foreach (Process process in Process.GetProcesses())
            {
                // The current process is skipped, so only a second running instance of this tool,
                // not this one, triggers the ExtractRunning message.
                if (process.Id != Process.GetCurrentProcess().Id)
                {
                    // Upper-casing makes the prefix checks ignore case. The first match breaks the
                    // loop, so at most one message is shown.
                    processName = process.ProcessName.ToUpper();
                    if (processName.Length > 0)
                    {
                        if (processName.StartsWith("IDXA"))
                        {
                            // The indexer throws KeyNotFoundException if this key is absent from
                            // the ini file, and the same holds for the other two messages.
                            MessageBox.Show(FormText["CloseIlluminatus"]);
                            canStart = false;
                            break;
                        }
                        if (processName.StartsWith("NRLDSERVICEUTILITIES"))
                        {
                            MessageBox.Show(FormText["CloseTools"]);
                            canStart = false;
                            break;
                        }
                        if (processName.StartsWith("DATAEXTRACT"))
                        {
                            MessageBox.Show(FormText["ExtractRunning"]);
                            canStart = false;
                            break;
                        }
                    }

                }
            }

            #endregion

            if (canStart)
            {
                LoginWindow loginWindow = new LoginWindow(FormText);

                // Any result other than OK ends Main without opening the main form.
                if (loginWindow.ShowDialog() == DialogResult.OK)
                {
                    Application.Run(new MainForm(loginWindow.OutputHash,FormText));
                }
            }
        }
    }

    public class StatusWindow : System.Windows.Forms.Form
    {
        // SETUP STATUS WINDOW
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label StatusLabel;
        private System.Windows.Forms.Label ExportLabel;
        private System.Windows.Forms.Button StatusCancelButton;
        private System.Windows.Forms.ProgressBar progressBar;

        // CREATE PROPERTIES FOR STATUS WINDOW
        private int Total;
        /// <summary>
        /// Updated through SetCount and read back by GetCount.
        /// </summary>
        private volatile int Count;
        /// <summary>
        /// Set only by the Cancel button. Nothing here stops the export, so the worker must poll
        /// Cancelled.
        /// </summary>
        private bool Cancel;
        private readonly string Cancelling;
        private readonly string ExportingStatus;

        // CONSTRUCTOR
        public StatusWindow(Dictionary<string,string> FormText)
        {
            InitializeComponent();
            this.Cancel = false;
            this.Total = 0;
            this.Count = 0;
            this.progressBar.Value = 0;

            //Populate form text
            this.Text = FormText["Status"];
            this.StatusCancelButton.Text = FormText["Cancel"];
            this.Cancelling = FormText["Cancelling"] + "...";
            this.ExportingStatus = FormText["ExportingStatus"];
            this.ExportLabel.Text = FormText["Exporting"];
            // Centers the label after its text changes, since AutoSize resizes it to fit the text.
            ExportLabel.Left = (Width - ExportLabel.Width)/2;
        }

        // GET COUNT OF RECORDS
        public int GetCount()
        {
            return Count;
        }

        // GET TOTAL NUMBER OF RECORDS
        public int GetTotal()
        {
            return Total;
        }

        public bool Cancelled()
        {
            return Cancel;
        }

        /// <summary>
        /// Zero or negative totals are ignored, leaving Total at 0 and the bar's Maximum at its
        /// previous value.
        /// </summary>
        public void SetTotal(int total)
        {
            if (total > 0)
            {
                Total = total;
                this.progressBar.Maximum = Total;
            }
        }

        /// <summary>
        /// The bar is clamped to its maximum. With Maximum 50 and count 60 it shows full, while the
        /// label still reads 60 against Total 50. A negative count makes ProgressBar.Value throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void SetCount(int count)
        {
            this.Count = count;
            if (this.Count <= progressBar.Maximum)
            {
                this.progressBar.Value = Count;
            }
            else
            {
                this.progressBar.Value = progressBar.Maximum;
            }
            // ExportingStatus is a format string that takes Count as argument 0 and Total as
            // argument 1.
            this.StatusLabel.Text = string.Format(ExportingStatus, Count, Total);
        }

        public void ShowText(string msg)
        {
            this.StatusLabel.Text = msg;
        }

        /// <summary>
        /// Shows the cancelling text and fills the bar at once, but only raises the flag.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            ShowText(Cancelling);
            this.progressBar.Value = progressBar.Maximum;
            this.Cancel = true;
        }

        // CLOSE OUT STATUS WINDOW
        protected override void Dispose(bool disposing)
        {
            // Releases designer components only on explicit disposal, then lets the base form
            // release its controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.StatusLabel = new System.Windows.Forms.Label();
            this.ExportLabel = new System.Windows.Forms.Label();
            this.StatusCancelButton = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Location = new System.Drawing.Point(12, 68);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(38, 15);
            this.StatusLabel.TabIndex = 0;
            this.StatusLabel.Text = "label1";
            // 
            // ExportLabel
            // 
            this.ExportLabel.AutoSize = true;
            this.ExportLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.ExportLabel.Location = new System.Drawing.Point(164, 8);
            this.ExportLabel.Margin = new System.Windows.Forms.Padding(3);
            this.ExportLabel.Name = "ExportLabel";
            this.ExportLabel.Size = new System.Drawing.Size(149, 21);
            this.ExportLabel.TabIndex = 1;
            this.ExportLabel.Text = "Exporting Records";
            // 
            // StatusCancelButton
            // 
            this.StatusCancelButton.Location = new System.Drawing.Point(397, 64);
            this.StatusCancelButton.Name = "StatusCancelButton";
            this.StatusCancelButton.Size = new System.Drawing.Size(75, 22);
            this.StatusCancelButton.TabIndex = 2;
            this.StatusCancelButton.Text = "Cancel";
            this.StatusCancelButton.UseVisualStyleBackColor = true;
            this.StatusCancelButton.Click += new System.EventHandler(CancelButton_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 35);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(460, 23);
            this.progressBar.TabIndex = 3;
            // 
            // StatusWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 111);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.StatusCancelButton);
            this.Controls.Add(this.ExportLabel);
            this.Controls.Add(this.StatusLabel);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximumSize = new System.Drawing.Size(500, 150);
            this.MinimumSize = new System.Drawing.Size(500, 150);
            this.Name = "StatusWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Data Extract Status";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }

}
