/*
 * Exports database tables as text: the user picks a database folder and an output folder, and the
 * export click checks that both exist, then shows a StatusWindow and runs ExportTables on the UI
 * thread. ExportTables first reads every file through ReadTable, which picks a TelbeDor reader
 * from the file's first two bytes and gives null for files it cannot use. This lets it set the
 * total record count before writing anything. It then writes one tab-separated file per table: a
 * header row built by Fields, then one row per record whose cells come from FieldText. The record
 * and file counts go back to the click handler, which logs them with the user name from OutputHash
 * and reports them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Elralin.Logging;
using TelbeDor;

namespace Data_Extract
{
    /// <summary>
    /// Main window: exports the tables of a database folder to tab-separated text files.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label DatabaseLabel;
        private System.Windows.Forms.TextBox DatabaseBox;
        private System.Windows.Forms.Button DatabaseBrowseButton;
        private System.Windows.Forms.Label OutputLabel;
        private System.Windows.Forms.TextBox OutputBox;
        private System.Windows.Forms.Button OutputBrowseButton;
        private System.Windows.Forms.Button ExportButton;
        private System.Windows.Forms.Button ExitButton;
        /// <summary>
        /// One dialog serves both Browse buttons; BrowseFolder sets its description and starting
        /// path again before each use.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog folderBrowser;

        /// <summary>
        /// Only the "User" key is read, and only after ExportTables has finished, so a missing key
        /// throws KeyNotFoundException after the output files are already written.
        /// </summary>
        private readonly Dictionary<string,string> OutputHash;
        /// <summary>
        /// Display strings looked up by key with the Dictionary indexer, so each key this form uses
        /// must be present or a KeyNotFoundException is thrown; the same dictionary is passed on to
        /// StatusWindow.
        /// </summary>
        private readonly Dictionary<string,string> FormText;

        // CONSTRUCTOR
        public MainForm(Dictionary<string,string> OutputHash, Dictionary<string,string> FormText)
        {
            // Must come first: the labels and buttons that the following lines set are null until
            // InitializeComponent creates them.
            InitializeComponent();
            this.OutputHash = OutputHash;
            this.FormText = FormText;

            //Populate form text
            this.Text = FormText["MainTitle"];
            this.DatabaseLabel.Text = FormText["DatabaseFolder"];
            this.OutputLabel.Text = FormText["OutputFolder"];
            this.DatabaseBrowseButton.Text = FormText["Browse"];
            this.OutputBrowseButton.Text = FormText["Browse"];
            this.ExportButton.Text = FormText["Export"];
            this.ExitButton.Text = FormText["Exit"];
        }

        private void DatabaseBrowseButton_Click(object sender, EventArgs e)
        {
            BrowseFolder(DatabaseBox, FormText["SelectDatabase"]);
        }

        private void OutputBrowseButton_Click(object sender, EventArgs e)
        {
            BrowseFolder(OutputBox, FormText["SelectOutput"]);
        }

        /// <summary>
        /// The dialog opens at whatever the box holds, and the box changes only on OK, so
        /// cancelling keeps the path already typed.
        /// </summary>
        private void BrowseFolder(TextBox box, string description)
        {
            folderBrowser.Description = description;
            folderBrowser.SelectedPath = box.Text;
            if (folderBrowser.ShowDialog(this) == DialogResult.OK)
            {
                box.Text = folderBrowser.SelectedPath;
            }
        }

        private void ExitButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ExportButton_Click(object sender, EventArgs e)
        {
            string database = DatabaseBox.Text.Trim();
            string output = OutputBox.Text.Trim();
            // Neither folder is created here, so the output folder must already exist as well as
            // the database folder.
            if ((database.Length == 0) || (output.Length == 0) || !Directory.Exists(database) || !Directory.Exists(output))
            {
                MessageBox.Show(FormText["FolderMissing"]);
                return;
            }

            StatusWindow status = new StatusWindow(FormText);
            // Shown modeless with this form as owner, so ExportTables keeps running here while
            // Application.DoEvents inside its loop lets the window's Cancel click be handled.
            status.Show(this);
            int files;
            int count = ExportTables(database, output, status, out files);
            // The cancel state is captured before the status window is closed, then used to choose
            // which message to show.
            bool cancelled = status.Cancelled();
            status.Close();

            Logger.LogAppMessage(string.Format("User {0} exported {1} records from {2}",
                OutputHash["User"], count, database), false);
            if (cancelled)
            {
                // ExportCancelled is formatted with the record count only, while ExportDone takes
                // the count as {0} and the file count as {1}.
                MessageBox.Show(string.Format(FormText["ExportCancelled"], count));
            }
            else
            {
                MessageBox.Show(string.Format(FormText["ExportDone"], count, files));
            }
        }

        /// <summary>
        /// Writes each table of the database folder to "file name.txt" in the output folder,
        /// showing the progress in status; returns the number of records written.
        /// </summary>
        public int ExportTables(string database, string output, StatusWindow status, out int files)
        {
            // READ EVERY TABLE FIRST SO THE TOTAL IS KNOWN
            List<string> names = new List<string>();
            List<IList> tables = new List<IList>();
            // Only files directly in the folder are listed; subfolders are not searched.
            string[] paths = Directory.GetFiles(database);
            // Ordinal order makes the table order, and so the row numbering on the status window,
            // independent of how the file system lists files; for example "NORMALS.DBN" comes
            // before "PATIENTS.DBN", and any uppercase name comes before a lowercase one.
            Array.Sort(paths, StringComparer.Ordinal);
            int total = 0;
            foreach (string path in paths)
            {
                IList records = ReadTable(path);
                // A null table, such as a text note, is left out completely: it adds nothing to
                // the total and gets no output file.
                if (records != null)
                {
                    names.Add(Path.GetFileName(path));
                    tables.Add(records);
                    total += records.Count;
                }
            }
            // The full total goes to the status window before the first SetCount call.
            status.SetTotal(total);

            int count = 0;
            files = 0;
            // Cancel is checked before each table, so after a cancel no further output file is
            // created; a cancel noticed before the first table leaves the output folder empty.
            for (int t = 0; (t < tables.Count) && !status.Cancelled(); t++)
            {
                // The output name is the whole input name plus ".txt", for example "PATIENTS.DBN"
                // becomes "PATIENTS.DBN.txt", and StreamWriter overwrites any file of that name.
                using (StreamWriter writer = new StreamWriter(Path.Combine(output, names[t] + ".txt")))
                {
                    // Counted as soon as the file is opened, so a table cut short by a cancel
                    // still counts as a file and keeps its partial rows.
                    files++;
                    // The record type is taken from the first generic argument of the table's
                    // runtime type, so each table must be a generic collection of its record type,
                    // like the List<T> values that ReadTable builds.
                    List<FieldInfo> fields = Fields(tables[t].GetType().GetGenericArguments()[0]);
                    List<string> columns = new List<string>();
                    foreach (FieldInfo field in fields)
                    {
                        columns.Add(field.Name);
                    }
                    // The header row is written even for a table with no records, which then gives
                    // a file holding only that line.
                    writer.WriteLine(string.Join("\t", columns));
                    foreach (object record in tables[t])
                    {
                        // Pumps pending window messages so the status window repaints and a Cancel
                        // click takes effect before the next row is written.
                        Application.DoEvents();
                        if (status.Cancelled())
                        {
                            break;
                        }
                        columns.Clear();
                        foreach (FieldInfo field in fields)
                        {
                            columns.Add(FieldText(field.GetValue(record)));
                        }
                        writer.WriteLine(string.Join("\t", columns));
                        // count runs on across all tables, so after two tables of 2 records each
                        // the status shows 4.
                        status.SetCount(++count);
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Reads a database file through its TelbeDor reader; null for a file of no known table or
        /// one that its reader refuses.
        /// </summary>
        private static IList ReadTable(string path)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(path);
                // Two bytes are needed for the id that BitConverter.ToUInt16 reads next; a shorter
                // file is skipped without a log entry.
                if (bytes.Length < 2)
                {
                    return null;
                }
                // The first two bytes are read in machine byte order as the file id; an id that
                // matches no case reaches default and is skipped silently.
                switch ((FILE_ID)BitConverter.ToUInt16(bytes, 0))
                {
                    case FILE_ID.PATIENTS_FIL:
                        // The reader's own parse of the header must give the same id, or control
                        // breaks out to the logged refusal below.
                        if (FM_PAT.HeaderFromArray(bytes).id.file_id == (UInt16)FILE_ID.PATIENTS_FIL)
                        {
                            // Records treats the first FM_PAT_SIZE bytes as the header and reads
                            // each following whole block as a record.
                            return Records(bytes, FM_PAT.FM_PAT_SIZE, FM_PAT.RecordFromArray);
                        }
                        break;
                    case FILE_ID.SCANS_FIL:
                        if (FM_SCN.HeaderFromArray(bytes).id.file_id == (UInt16)FILE_ID.SCANS_FIL)
                        {
                            return Records(bytes, FM_SCN.FM_SCN_SIZE, FM_SCN.RecordFromArray);
                        }
                        break;
                    case FILE_ID.REGIONS_FIL:
                        FM_REG regions = new FM_REG(bytes);
                        if (regions.header.id.file_id == (UInt16)FILE_ID.REGIONS_FIL)
                        {
                            return regions.records;
                        }
                        break;
                    case FILE_ID.NORMALS_FIL:
                        // No id check is made on normal files: the records that FM_NORM yields are
                        // returned as they are.
                        return new FM_NORM(bytes).records;
                    case FILE_ID.SCDFILE:
                        // A file of this kind becomes a one-row table holding only its header.
                        FM_SCD.SCD_HEADER scd = FM_SCD.HeaderFromArray(bytes);
                        if (scd.id.file_id == (UInt16)FILE_ID.SCDFILE)
                        {
                            return new List<FM_SCD.SCD_HEADER>() { scd };
                        }
                        break;
                    case FILE_ID.SETUP_FIL:
                        FM_SET set = new FM_SET();
                        // The setup file is loaded again from its path by FM_SET itself, not from
                        // the bytes already read, and exported as one row.
                        if (set.LoadHeaderFromFile(path))
                        {
                            return new List<FM_SET.FM_SETUP>() { set.setup };
                        }
                        break;
                    default:
                        return null;
                }
                // Only reached through a break, that is, when the id matched a case but that
                // reader's check failed.
                Logger.LogAppMessage("File refused by its reader: " + path, true);
            }
            catch (Exception ex)
            {
                // Any exception from reading or parsing is logged and the file is skipped, so one
                // bad file does not stop the export of the others.
                Logger.LogAppMessage("File refused by its reader: " + path + ": " + ex.Message, true);
            }
            return null;
        }

        // Each whole block of size bytes after the header block, read by read
        private static List<T> Records<T>(byte[] bytes, int size, Func<byte[], T> read)
        {
            List<T> records = new List<T>();
            // Offset 0 is skipped as the header block, and a trailing partial block is dropped:
            // with size 100 and 250 bytes, only offset 100 is read, because 200 + 100 > 250. size
            // must be positive for the loop to advance.
            for (int offset = size; offset + size <= bytes.Length; offset += size)
            {
                // Each record gets its own copy of its block, so read sees the record starting at
                // index 0.
                byte[] block = new byte[size];
                Array.Copy(bytes, offset, block, 0, size);
                records.Add(read(block));
            }
            return records;
        }

        // Public fields in declaration order, padding left out
        private static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Only a field named exactly "padding" is left out; any other name, even one
                // starting with "padding", stays a column.
                if (field.Name != "padding")
                {
                    fields.Add(field);
                }
            }
            return fields;
        }

        // A string is cut at its first NUL and trimmed, a struct or an array joined by commas
        private static string FieldText(object value)
        {
            if (value == null)
            {
                // A null value gives an empty cell, so the row still has one cell per column.
                return "";
            }
            if (value is string)
            {
                string text = (string)value;
                if (text.IndexOf('\0') >= 0)
                {
                    // Everything from the first NUL on is dropped before trimming, so "AB\0CD "
                    // becomes "AB".
                    text = text.Remove(text.IndexOf('\0'));
                }
                return text.Trim();
            }
            List<string> parts = new List<string>();
            if (value is Array)
            {
                // Elements are rendered one by one through this method and joined by commas, so an
                // array of structs flattens into one list: two norm points (20, 1, 0.2) and (40,
                // 0.8, 0.2) begin "20,1,0.2,40,0.8,0.2".
                foreach (object item in (Array)value)
                {
                    parts.Add(FieldText(item));
                }
                return string.Join(",", parts);
            }
            Type type = value.GetType();
            // Only structs that are neither primitive nor enum are split into their fields;
            // numbers and enums fall through to Convert.ToString below.
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum)
            {
                foreach (FieldInfo field in Fields(type))
                {
                    parts.Add(FieldText(field.GetValue(value)));
                }
                return string.Join(",", parts);
            }
            // Invariant culture keeps a decimal point whatever the machine's culture, so 0.5 is
            // written "0.5".
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // CLOSE OUT MAIN WINDOW
        protected override void Dispose(bool disposing)
        {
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
            this.DatabaseLabel = new System.Windows.Forms.Label();
            this.DatabaseBox = new System.Windows.Forms.TextBox();
            this.DatabaseBrowseButton = new System.Windows.Forms.Button();
            this.OutputLabel = new System.Windows.Forms.Label();
            this.OutputBox = new System.Windows.Forms.TextBox();
            this.OutputBrowseButton = new System.Windows.Forms.Button();
            this.ExportButton = new System.Windows.Forms.Button();
            this.ExitButton = new System.Windows.Forms.Button();
            this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // DatabaseLabel
            // 
            this.DatabaseLabel.AutoSize = true;
            this.DatabaseLabel.Location = new System.Drawing.Point(12, 15);
            this.DatabaseLabel.Name = "DatabaseLabel";
            this.DatabaseLabel.TabIndex = 0;
            // 
            // DatabaseBox
            // 
            this.DatabaseBox.Location = new System.Drawing.Point(120, 12);
            this.DatabaseBox.Name = "DatabaseBox";
            this.DatabaseBox.Size = new System.Drawing.Size(270, 23);
            this.DatabaseBox.TabIndex = 1;
            // 
            // DatabaseBrowseButton
            // 
            this.DatabaseBrowseButton.Location = new System.Drawing.Point(397, 11);
            this.DatabaseBrowseButton.Name = "DatabaseBrowseButton";
            this.DatabaseBrowseButton.Size = new System.Drawing.Size(75, 25);
            this.DatabaseBrowseButton.TabIndex = 2;
            this.DatabaseBrowseButton.UseVisualStyleBackColor = true;
            this.DatabaseBrowseButton.Click += new System.EventHandler(DatabaseBrowseButton_Click);
            // 
            // OutputLabel
            // 
            this.OutputLabel.AutoSize = true;
            this.OutputLabel.Location = new System.Drawing.Point(12, 47);
            this.OutputLabel.Name = "OutputLabel";
            this.OutputLabel.TabIndex = 3;
            // 
            // OutputBox
            // 
            this.OutputBox.Location = new System.Drawing.Point(120, 44);
            this.OutputBox.Name = "OutputBox";
            this.OutputBox.Size = new System.Drawing.Size(270, 23);
            this.OutputBox.TabIndex = 4;
            // 
            // OutputBrowseButton
            // 
            this.OutputBrowseButton.Location = new System.Drawing.Point(397, 43);
            this.OutputBrowseButton.Name = "OutputBrowseButton";
            this.OutputBrowseButton.Size = new System.Drawing.Size(75, 25);
            this.OutputBrowseButton.TabIndex = 5;
            this.OutputBrowseButton.UseVisualStyleBackColor = true;
            this.OutputBrowseButton.Click += new System.EventHandler(OutputBrowseButton_Click);
            // 
            // ExportButton
            // 
            this.ExportButton.Location = new System.Drawing.Point(316, 84);
            this.ExportButton.Name = "ExportButton";
            this.ExportButton.Size = new System.Drawing.Size(75, 25);
            this.ExportButton.TabIndex = 6;
            this.ExportButton.UseVisualStyleBackColor = true;
            this.ExportButton.Click += new System.EventHandler(ExportButton_Click);
            // 
            // ExitButton
            // 
            this.ExitButton.Location = new System.Drawing.Point(397, 84);
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.Size = new System.Drawing.Size(75, 25);
            this.ExitButton.TabIndex = 7;
            this.ExitButton.UseVisualStyleBackColor = true;
            this.ExitButton.Click += new System.EventHandler(ExitButton_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 121);
            this.Controls.Add(this.DatabaseLabel);
            this.Controls.Add(this.DatabaseBox);
            this.Controls.Add(this.DatabaseBrowseButton);
            this.Controls.Add(this.OutputLabel);
            this.Controls.Add(this.OutputBox);
            this.Controls.Add(this.OutputBrowseButton);
            this.Controls.Add(this.ExportButton);
            this.Controls.Add(this.ExitButton);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
