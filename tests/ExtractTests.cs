/*
 * Tests export, cancel, sign-in and start-up against the shipped form text. The export tests build
 * a database folder of synthetic files with the Bytes helpers, run MainForm.ExportTables into a
 * new temp folder, and read the text files back by column name. The cancel and sign-in tests show
 * their windows and click buttons through PerformClick. The start-up test runs DataExtract.exe
 * under mono in a fresh working folder and waits for the logger's file there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Data_Extract;
using Elralin.Logging;
using Elralin.Norlib;
using TelbeDor;
using Xunit;
using static Tests.Bytes;

namespace Tests
{
    public class ExtractTests
    {
        // The form text that the program ships, read as its start-up reads it
        static Dictionary<string,string> FormText()
        {
            Dictionary<string,string> text = new Dictionary<string,string>();
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "ExtractText.ini")))
            {
                // Keeps lines longer than 3 characters that do not start with '#' and have '='
                // after the first character. The value ends at the next '=', so "A=b=c" gives "b",
                // and a repeated key makes Add throw ArgumentException.
                if ((line.Length > 3) && (line[0] != '#') && (line.IndexOf('=') > 0))
                {
                    text.Add(line.Split('=')[0], line.Split('=')[1]);
                }
            }
            return text;
        }

        // A database folder of two patients, two scans, two regions, two norms, a setup and a note
        static string Database()
        {
            // Nine records in five readable files: two patients, two scans, two regions, two norms
            // and one setup. NOTE.TXT is not a table and must be skipped. Each header block
            // carries only its file id.
            string folder = NewFolder();
            byte[] pat1 = Block(FM_PAT.FM_PAT_SIZE), pat2 = Block(FM_PAT.FM_PAT_SIZE);
            Put(pat1, Off<FM_PAT.PAT_RECORD>("pat_name"), "SMITH^ANN");
            Put(pat2, Off<FM_PAT.PAT_RECORD>("pat_name"), "JONES^BO");
            // 0.5 is a double literal, so Put writes 8 bytes at the field's offset.
            Put(pat2, Off<FM_PAT.PAT_RECORD>("rfa_min_bmd"), 0.5);
            WriteFile(folder, "PATIENTS.DBN", Join(Block(FM_PAT.FM_PAT_SIZE, (ushort)FILE_ID.PATIENTS_FIL), pat1, pat2));
            byte[] scan1 = Block(FM_SCN.FM_SCN_SIZE), scan2 = Block(FM_SCN.FM_SCN_SIZE);
            Put(scan2, Off<FM_SCN.SCAN_RECORD>("scan_type"), "HIP");
            WriteFile(folder, "SCANS.DBN", Join(Block(FM_SCN.FM_SCN_SIZE, (ushort)FILE_ID.SCANS_FIL), scan1, scan2));
            byte[] regHead = Block(FM_REG.FM_REG_SIZE, (ushort)FILE_ID.REGIONS_FIL);
            Put(regHead, 8, 2u);
            WriteFile(folder, "REGIONS.DBN", Join(regHead, Region("L2", 1, 1.5f, 2, 0), Region("L3", 2, 1, 1, 0)));
            // The first norm's next value 2 links to the second norm, whose 0 ends the chain. The
            // first norm has two points, (20, 1, 0.2) and (40, 0.8, 0.2); the second has none.
            WriteFile(folder, "NORMALS.DBN", Join(NormHeader((ushort)FILE_ID.NORMALS_FIL, 2),
                Norm(2, 1, 1, "White", 2, 0, 0, 1, 20, 1, 0.2f, 40, 0.8f, 0.2f), Norm(0, 1, 1, "Asian", 2, 0, 0, 1)));
            byte[] setup = Block(2048, (ushort)FILE_ID.SETUP_FIL);
            Put(setup, Off<FM_SET.FM_SETUP>("scnr_id"), "SCN-42");
            WriteFile(folder, "SETUP.DBN", setup);
            WriteFile(folder, "NOTE.TXT", new byte[] { 65, 66, 67 });
            return folder;
        }

        static string Column(string[] lines, int row, string name)
        {
            // The column is found by name in the header row; an unknown name gives index -1 and an
            // IndexOutOfRangeException.
            return lines[row].Split('\t')[Array.IndexOf(lines[0].Split('\t'), name)];
        }

        [Fact]
        public void ExportWritesEachTableToText()
        {
            string output = NewFolder();
            Dictionary<string,string> text = FormText();
            StatusWindow status = new StatusWindow(text);
            int files;
            int count = new MainForm(new Dictionary<string,string> { { "User", "alice" } }, text)
                .ExportTables(Database(), output, status, out files);
            // 9 = 2 patients + 2 scans + 2 regions + 2 norms + 1 setup, and 5 files because
            // NOTE.TXT adds neither.
            Assert.Equal(9, count);
            Assert.Equal(5, files);
            Assert.Equal(9, status.GetCount());
            Assert.False(File.Exists(Path.Combine(output, "NOTE.TXT.txt")));

            string[] patients = File.ReadAllLines(Path.Combine(output, "PATIENTS.DBN.txt"));
            Assert.Equal(3, patients.Length);
            Assert.StartsWith("next_name\tprev_name\t", patients[0]);
            Assert.DoesNotContain("padding", patients[0]);
            Assert.Equal("SMITH^ANN", Column(patients, 1, "pat_name"));
            Assert.Equal("JONES^BO", Column(patients, 2, "pat_name"));
            Assert.Equal("0.5", Column(patients, 2, "rfa_min_bmd"));
            Assert.Equal("HIP", Column(File.ReadAllLines(Path.Combine(output, "SCANS.DBN.txt")), 2, "scan_type"));
            string[] regions = File.ReadAllLines(Path.Combine(output, "REGIONS.DBN.txt"));
            Assert.Equal("1.5", Column(regions, 1, "tot_bon_min"));
            Assert.Equal("L3", Column(regions, 2, "reg_type"));
            string[] norms = File.ReadAllLines(Path.Combine(output, "NORMALS.DBN.txt"));
            // StartsWith because the unused points are all zero bytes and go on as "0,0,0" after
            // these.
            Assert.StartsWith("20,1,0.2,40,0.8,0.2,0,0,0", Column(norms, 1, "data_point"));
            Assert.Equal("Asian", Column(norms, 2, "race"));
            string[] setup = File.ReadAllLines(Path.Combine(output, "SETUP.DBN.txt"));
            // The setup's id struct is flattened by FieldText into its three fields joined by
            // commas.
            Assert.Equal("11,0,0", Column(setup, 1, "id"));
            Assert.Equal("SCN-42", Column(setup, 1, "scnr_id"));
        }

        [Fact]
        public void CancelStopsTheExport()
        {
            string output = NewFolder();
            Dictionary<string,string> text = FormText();
            StatusWindow status = new StatusWindow(text);
            // The window must be shown for PerformClick to raise Click, because a button that
            // cannot be selected ignores it.
            status.Show();
            ((Button)status.Controls.Find("StatusCancelButton", true)[0]).PerformClick();
            Assert.True(status.Cancelled());
            int files;
            int count = new MainForm(new Dictionary<string,string> { { "User", "alice" } }, text)
                .ExportTables(Database(), output, status, out files);
            status.Close();
            Assert.True(count < 9);
            // The cancel comes before the first table, so no output file is ever opened.
            Assert.Empty(Directory.GetFiles(output));
        }

        [Fact]
        public void LoginOKWithBothBoxesFilled()
        {
            LoginWindow login = new LoginWindow(FormText());
            // Shown for the same reason as the status window: PerformClick needs a selectable
            // button.
            login.Show();
            ((TextBox)login.Controls.Find("UserNameBox", true)[0]).Text = "alice";
            ((TextBox)login.Controls.Find("PasswordBox", true)[0]).Text = "secret";
            ((Button)login.Controls.Find("LoginOKButton", true)[0]).PerformClick();
            Assert.Equal(DialogResult.OK, login.DialogResult);
            Assert.Equal("alice", login.OutputHash["User"]);
        }

        [Fact]
        public void StartWithoutFormTextLogsTheError()
        {
            string folder = NewFolder();
            string log = Path.Combine(folder, Logger.LogFile);
            ProcessStartInfo start = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataExtract.exe") + "\"");
            // The fresh working folder receives the logger's AppMessages.log, which is written to
            // the current directory, so only this run's lines are read.
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            using (Process process = Process.Start(start))
            {
                // Polls every 250 ms, up to 240 times (about 60 seconds), stopping as soon as the
                // log holds the message; a process still running afterwards is killed.
                for (int i = 0; (i < 240) && !(File.Exists(log) && File.ReadAllText(log).Contains("Error loading form text")); i++)
                {
                    Thread.Sleep(250);
                }
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            Assert.Contains("Error loading form text", File.ReadAllText(log));
        }
    }
}
