/*
 * Drives the converter form as a user does: Browse answers the open dialog with a copy of a sample
 * log, Convert starts the worker thread, and the message box that ends each run is answered. The
 * test thread is the form's UI thread, so every wait pumps its messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using OpenFileDialogueSample;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// With test parallelization turned off for the assembly, only one test at a time shows a form,
/// changes PATH or touches the numbered segment files in the shared temp folder.
/// </summary>
public class ConverterFormTests : IDisposable
{
	/// <summary>
	/// A GUID in the name gives each test its own folder, so the exact file listings asserted below
	/// see only what that test's run wrote.
	/// </summary>
	private readonly string folder = Path.Combine(Path.GetTempPath(), "velrino-" + Guid.NewGuid().ToString("N"));
	private readonly rentelix form;

	public ConverterFormTests()
	{
		Directory.CreateDirectory(folder);
		// Once Show returns, StartWritesTheConvertersAndClosingRemovesThem expects both converter
		// files to be in the temp folder.
		form = new rentelix();
		form.Show();
	}

	public void Dispose()
	{
		// Closing the form removes the converter files; the recursive delete then drops the log
		// copies and every output written beside them.
		form.Close();
		Directory.Delete(folder, true);
	}

	private T Control<T>(string name)
	{
		// Reads a private instance field of rentelix by name; a misspelled name makes GetField
		// return null, and the call then throws NullReferenceException.
		return (T)typeof(rentelix).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	private static void PumpUntil(Func<bool> condition)
	{
		// Polls every 20 ms for up to 60 seconds, calling Application.DoEvents in between so the
		// form's handlers and any Invoke calls from the worker thread run on this thread; past the
		// limit the Assert fails the test.
		DateTime end = DateTime.Now.AddSeconds(60);
		while (!condition())
		{
			Assert.True(DateTime.Now < end, "timed out");
			Application.DoEvents();
			Thread.Sleep(20);
		}
	}

	private static Form OpenForm(string title)
	{
		try
		{
			// Matches on the window title and returns null while no such form is open, so callers
			// can poll.
			return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title);
		}
		catch (InvalidOperationException)
		{
			return null; // a form opened on another thread while the list was read
		}
	}

	/// <summary>Browse picks a copy of the sample log; Convert starts the run.</summary>
	private string Convert(string sample)
	{
		// The sample is copied from the data folder under the current directory, so outputs land
		// beside the copy and the sample itself stays untouched.
		string log = Path.Combine(folder, sample);
		File.Copy(Path.Combine("data", sample), log);
		BrowseAndConvert(log);
		return log;
	}

	private void BrowseAndConvert(string log)
	{
		// The open dialog is modal, so PerformClick on Browse blocks until it closes; a WinForms
		// timer still ticks inside that modal loop and answers the dialog once it appears.
		System.Windows.Forms.Timer answerDialog = new System.Windows.Forms.Timer { Interval = 200 };
		answerDialog.Tick += (s, e) =>
		{
			Form dialog = OpenForm("Browse Quadatix Binary Files");
			if (dialog == null)
				return;
			// Stopping first keeps a later tick from answering the dialog a second time.
			answerDialog.Stop();
			// The exact type check skips combo box subclasses; the file name box is the plain one
			// that is still empty.
			dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = log;
			dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
		};
		answerDialog.Start();
		Control<Button>("BrowseButton").PerformClick();
		// When PerformClick returns, the dialog is closed, the chosen path is in textBox1 and
		// Convert is enabled.
		Assert.Equal(log, Control<TextBox>("textBox1").Text);
		Assert.True(Control<Button>("ConvertButton").Enabled);
		Control<Button>("ConvertButton").PerformClick();
	}

	/// <summary>Waits for the box that ends the run.</summary>
	private static Form MessageBoxShown()
	{
		Form box = null;
		// The question and the warning both use this title; the buttons they carry tell them
		// apart.
		PumpUntil(() => (box = OpenForm("Conversion Successful")) != null);
		return box;
	}

	/// <summary>Clicks one of the box's buttons, waits for the controls to come back and returns all the buttons.</summary>
	private string[] Answer(Form box, string button)
	{
		Button[] buttons = box.Controls.OfType<Button>().ToArray();
		// The box may belong to another thread, so the click is marshalled through Invoke; waiting
		// for ConvertButton afterwards means the form has given its controls back.
		box.Invoke((MethodInvoker)(() => buttons.First(b => b.Text == button).PerformClick()));
		PumpUntil(() => Control<Button>("ConvertButton").Enabled);
		return buttons.Select(b => b.Text).ToArray();
	}

	/// <summary>The trimmed values of the header lines with this label.</summary>
	private static string[] Values(string[] lines, string label)
	{
		// Header labels start at column 61, so a line holding "P1" padded to 60 characters
		// followed by MARKER NAME yields "P1"; lines of 60 characters or fewer carry no label and
		// are skipped.
		return lines.Where(l => l.Length > 60 && l.Substring(60).Trim() == label).Select(l => l.Substring(0, 60).Trim()).ToArray();
	}

	[Fact]
	public void StartWritesTheConvertersAndClosingRemovesThem()
	{
		// Path.GetTempPath ends with a separator, so plain concatenation gives full file paths.
		string hemi2rnx = Path.GetTempPath() + "hemi2rnx.exe";
		string convbin = Path.GetTempPath() + "convbin.exe";
		Assert.Equal("Quadatix Rinex Converter V0.6", form.Text);
		Assert.True(File.Exists(hemi2rnx) && File.Exists(convbin));
		Assert.False(Control<Button>("ConvertButton").Enabled);
		Assert.False(Control<ProgressBar>("progressBar1").Visible);
		// Closing is what removes both converter files.
		form.Close();
		Assert.False(File.Exists(hemi2rnx) || File.Exists(convbin));
	}

	[Fact]
	public void StaticType17IsConvertedAndYesOpensTheOutputFolder()
	{
		// A fake explorer script, placed first on PATH, writes the argument it receives to a file
		// named opened, so the effect of answering Yes can be checked.
		string explorerBin = Path.Combine(folder, "bin");
		Directory.CreateDirectory(explorerBin);
		File.WriteAllText(Path.Combine(explorerBin, "explorer"), "#!/bin/sh\necho \"$1\" > \"$(dirname \"$0\")/opened\"\n");
		// Without the execute bit, starting explorer through PATH would fail.
		System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(explorerBin, "explorer")).WaitForExit();
		string path = Environment.GetEnvironmentVariable("PATH");
		string[] lines;
		Environment.SetEnvironmentVariable("PATH", explorerBin + ":" + path);
		try
		{
			Convert("static17.bin");
			Form question = MessageBoxShown();
			// The output is complete once the question is asked.
			lines = File.ReadAllLines(Path.Combine(folder, "static17.21O"));
			Assert.Equal(new[] { "Yes", "No" }, Answer(question, "Yes"));
			// The script runs as its own process, so the test polls for its file rather than
			// expecting it right after the click.
			PumpUntil(() => File.Exists(Path.Combine(explorerBin, "opened")));
		}
		finally
		{
			// Restoring PATH in finally keeps a failed step from leaving the fake explorer in
			// place for later tests.
			Environment.SetEnvironmentVariable("PATH", path);
		}
		Assert.Equal(folder, File.ReadAllText(Path.Combine(explorerBin, "opened")).Trim());

		// These are zero-based indexes: 2 is the PGM line, 3 MARKER NAME, 8 APPROX POSITION XYZ
		// and 9 ANTENNA: DELTA H/E/N.
		Assert.StartsWith("TalbeRo_0.1", lines[2]);
		Assert.Equal("static_point                                                MARKER NAME", lines[3]);
		Assert.Equal("-2850079.089    4655701.996    3287769.637                  APPROX POSITION XYZ", lines[8]);
		Assert.Equal("        1.520        0.0000        0.0000                   ANTENNA: DELTA H/E/N", lines[9]);
		// The prefix fixes the date and the tens digit of the minute, so it counts the epoch
		// records from 15:50 to 15:59.
		Assert.Equal(20, lines.Count(l => l.StartsWith("> 2021 02 28 15 5")));
	}

	[Fact]
	public void StaticType117OnlyWarns()
	{
		Convert("static117.bin");
		// Type 117 ends with a single OK box and leaves only the copied log in the folder.
		Assert.Equal(new[] { "OK" }, Answer(MessageBoxShown(), "OK"));
		Assert.Equal(new[] { "static117.bin" }, Directory.GetFiles(folder).Select(Path.GetFileName));
	}

	[Fact]
	public void OtherDataTypeConvertsNothingAndGivesTheControlsBack()
	{
		string log = Path.Combine(folder, "type18.bin");
		byte[] bytes = File.ReadAllBytes(Path.Combine("data", "static17.bin"));
		// The tag is searched in the first 200 bytes read as ASCII; index + 6 is the '7' of
		// "Type:17", which turns it into "Type:18".
		bytes[Encoding.ASCII.GetString(bytes, 0, 200).IndexOf("Type:17") + 6] = (byte)'8';
		File.WriteAllBytes(log, bytes);
		BrowseAndConvert(log);
		// No box is awaited here; the controls must already be back, with nothing written, when
		// Convert's click returns.
		Assert.True(Control<Button>("ConvertButton").Enabled);
		Assert.False(Control<ProgressBar>("progressBar1").Visible);
		Assert.True(Control<CheckBox>("checkBox1").Enabled && Control<CheckBox>("checkBox6").Enabled);
		Assert.Equal(new[] { log }, Directory.GetFiles(folder));
	}

	[Theory]
	[InlineData("ppk17.bin", "G   16 C1C L1C D1C S1C C2Y L2Y D2Y S2Y C2X L2X D2X S2X C5Q  SYS / # / OBS TYPES")]
	[InlineData("ppk117.bin", "format: NovAtel OEM6                                        COMMENT")]
	public void TaggedLogIsMergedFromItsSegments(string sample, string headerLine)
	{
		// Segments are numbered from 1, and each has a .tmp raw file plus .tmpr and .obs files in
		// the temp folder; four numbers cover these samples.
		string[] segmentFiles = Enumerable.Range(1, 4).SelectMany(i => new[] { ".tmp", ".tmpr", ".obs" }.Select(e => Path.GetTempPath() + i + e)).ToArray();
		foreach (string file in segmentFiles)
			File.Delete(file); // left by an earlier run that failed
		string log = Convert(sample);
		Assert.Equal(new[] { "Yes", "No" }, Answer(MessageBoxShown(), "No"));

		string[] lines = File.ReadAllLines(Path.ChangeExtension(log, ".21O"));
		Assert.Contains(headerLine, lines);
		Assert.Equal(new[] { "P1", "P2" }, Values(lines, "MARKER NAME"));
		Assert.Equal(new[] { "1", "2" }, Values(lines, "MARKER NUMBER"));
		Assert.Equal(new[] { "-2850079.0892  4655701.9959  3287769.6371", "-2850093.8513    4655653.1188    3287826.8321" },
			Values(lines, "APPROX POSITION XYZ"));
		Assert.Equal(new[] { "1.500        0.0000        0.0000", "1.600        0.0000        0.0000" }, Values(lines, "ANTENNA: DELTA H/E/N"));
		Assert.Equal(new[] { "2021    02    28    15    51   41.0000000     GPS" }, Values(lines, "TIME OF FIRST OBS"));
		Assert.Equal(new[] { "2021    02    28    15    51   56.0000000     GPS" }, Values(lines, "TIME OF LAST OBS"));

		// Epochs 0 to 15 in order, with a block before each segment after the first.
		string[] records = lines.SkipWhile(l => !l.StartsWith(">")).Where(l => l.StartsWith(">")).ToArray();
		// Sixteen epochs, at 41 to 56 seconds, each with epoch flag 0 and six satellites.
		string[] epochs = Enumerable.Range(41, 16).Select(s => "> 2021 02 28 15 51 " + s + ".0000000  0  6").ToArray();
		// In RINEX 3 an event flag of 2 starts a moving antenna and 3 starts a new site
		// occupation, each followed by the given number of header lines (1 and 5 here).
		string kinematic = ">                              2  1";
		string newSite = ">                              3  5";
		Assert.Equal(epochs.Take(4).Concat(new[] { kinematic }).Concat(epochs.Skip(4).Take(4)).Concat(new[] { newSite })
			.Concat(epochs.Skip(8).Take(4)).Concat(new[] { kinematic }).Concat(epochs.Skip(12)),
			records.Select(r => r.TrimEnd()));

		// The four segments and their converted files are removed.
		Assert.DoesNotContain(segmentFiles, File.Exists);
	}
}
