/*
 * Windows Forms front end that converts one receiver log. On start it writes two executables
 * embedded in the assembly into the temp folder. The Browse button puts a chosen .bin path in the
 * text box. The Convert button resets the static scan state and runs process_input_file on a
 * background thread. That method reads the whole log, lets GetRayBreak cut it at tags into
 * numbered temp segment files kept in one shared static holder, then hands the holder to GnssUtils
 * for a kinematic build or converts the log as a static session.
 */
using VelriNo;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace OpenFileDialogueSample
{
	public class rentelix : Form
	{
		/// <summary>
		/// Byte offsets into the log being scanned: backPos is the last byte before the latest tag,
		/// and nextPos is the first byte after its closing '&gt;', which stays 0 until a tag has
		/// been seen.
		/// </summary>
		private static int backPos = 0;
		private static int nextPos = 0;
		/// <summary>
		/// Count of segment files written so far; each new segment is named by this number, so the
		/// first one is 1.tmp in the temp folder.
		/// </summary>
		private static int segmentCount = 0;
		/// <summary>
		/// Set as soon as any start or stop tag is found, and it chooses between the kinematic and
		/// the static conversion.
		/// </summary>
		private static bool containsPpkMarkers = false;
		/// <summary>
		/// Latest decoded start tag and stop tag; a segment that ends at a stop tag takes whichever
		/// start info is current at that moment.
		/// </summary>
		private static RayStrInfo cRayStrInfo;
		private static RayStpInfo cRayStpInfo;
		/// <summary>
		/// Collects the segments of the current run and is handed whole to the kinematic build.
		/// </summary>
		private static SplittedRawFileInfoHolder splittedRawFileInfoHolder;

		public rentelix()
		{
			InitializeComponent();
			FormClosed += new FormClosedEventHandler(Form_FormClosed);
			this.Text = "Quadatix Rinex Converter V0.6";
			string tempPath = System.IO.Path.GetTempPath();
			// Copies each embedded executable into the temp folder one byte at a time, so both
			// exist on disk while the form is open; Form_FormClosed deletes them again.
			Stream manifestResourceStreamExe = Assembly.GetExecutingAssembly().GetManifestResourceStream("VelriNo.Unis2Rnx0.1.4.exe");
			FileStream exeFile = new FileStream(tempPath + "hemi2rnx.exe", FileMode.OpenOrCreate);
			for (int i = 0; i < manifestResourceStreamExe.Length; i++)
			{
				exeFile.WriteByte((byte)manifestResourceStreamExe.ReadByte());
			}
			exeFile.Close();
			manifestResourceStreamExe.Close();


			Stream manifestResourceStreamConvbinExe = Assembly.GetExecutingAssembly().GetManifestResourceStream("VelriNo.convbin.exe");
			FileStream convbinFile = new FileStream(tempPath + "convbin.exe", FileMode.OpenOrCreate);
			for (int i = 0; i < manifestResourceStreamConvbinExe.Length; i++)
			{
				convbinFile.WriteByte((byte)manifestResourceStreamConvbinExe.ReadByte());
			}
			convbinFile.Close();
			manifestResourceStreamConvbinExe.Close();

			decimal test1;
			if (Decimal.TryParse("6", out test1))
				Console.WriteLine(test1.ToString("00"));
			else
				Console.WriteLine("not a Decimal");

		}


		private System.ComponentModel.IContainer components;
		private OpenFileDialog openFileDialog1;
		private Button ConvertButton;
		private TextBox textBox1;
		private Button BrowseButton;
		private Label label1;
		private CheckBox checkBox1;
		private CheckBox checkBox2;
		private CheckBox checkBox3;
		private CheckBox checkBox4;
		private CheckBox checkBox5;
		private ProgressBar progressBar1;
		private CheckBox checkBox6;

		/// <summary>
		/// Lets the user pick one .bin log; on OK the path goes into the read-only text box, where
		/// the Convert handler reads it, and Convert is enabled.
		/// </summary>
		private void BrowseButton_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				InitialDirectory = "D:\\",
				Title = "Browse Quadatix Binary Files",
				CheckFileExists = true,
				CheckPathExists = true,
				DefaultExt = "20O",
				Filter = "Quadatix Raw data (*.bin)|*.bin",
				FilterIndex = 2,
				RestoreDirectory = true,
				ReadOnlyChecked = true,
				ShowReadOnly = true,
			};

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				textBox1.Text = openFileDialog.FileName;
				ConvertButton.Enabled = true;
			}

		}

		/// <summary>
		/// Handler of the Convert button: it clears the static scan state left by an earlier run,
		/// derives the output path, decodes the log header, locks the controls and starts the
		/// conversion on a worker thread.
		/// </summary>
		private void ConvertButton_Click(object sender, EventArgs e)
		{
			rentelix.backPos = 0;
			rentelix.nextPos = 0;
			rentelix.segmentCount = 0;
			rentelix.containsPpkMarkers = false;

			string inputFileFullPath = this.textBox1.Text;
			var inputFileName = System.IO.Path.GetFileNameWithoutExtension(inputFileFullPath);
			var inputFileDir = System.IO.Path.GetDirectoryName(inputFileFullPath);
			// The output keeps the input's folder and base name with a .21O extension, e.g.
			// D:\logs\site.bin becomes D:\logs\site.21O.
			var outputFileName = inputFileName + ".21O";
			var outputFileFullPath = inputFileDir + "\\" + outputFileName;

			RawDataInfo rawDataInfo = GnssUtils.decodeFirstLine(inputFileFullPath);

			this.progressBar1.Visible = true;
			this.ConvertButton.Enabled = false;
			this.checkBox1.Enabled = false;
			this.checkBox2.Enabled = false;
			this.checkBox3.Enabled = false;
			this.checkBox4.Enabled = false;
			this.checkBox5.Enabled = false;
			this.checkBox6.Enabled = false;

			// A header without a data type is treated as type 17.
			if (rawDataInfo.dataType == null)
			{
				rawDataInfo.dataType = "17";
			}


			// Only types 17 and 117 start a conversion; the thread is a background one, so it does
			// not keep the process alive after the form closes. Any other type gives the controls
			// back at once.
			if (rawDataInfo.dataType.Equals("17") || rawDataInfo.dataType.Equals("117"))
			{
				new System.Threading.Thread(() =>
				{
					System.Threading.Thread.CurrentThread.IsBackground = true;
					this.process_input_file(rawDataInfo, inputFileFullPath, outputFileFullPath);
				}).Start();
			}
			else
			{
				SetProgressBarVisibility(false);
			}

		}

		public bool ThumbnailCallback()
		{
			return false;
		}
		private void rentelix_Load(object sender, EventArgs e)
		{

		}
		delegate void SetProgressBarVisibilityCallback(bool visibility);
		/// <summary>
		/// Restores the idle state of the form; called from the worker thread, it re-enters itself
		/// on the UI thread through Invoke, because controls may only be changed on the thread that
		/// created them.
		/// </summary>
		private void SetProgressBarVisibility(bool visibility)
		{
			if (progressBar1.InvokeRequired)
			{
				SetProgressBarVisibilityCallback d = new SetProgressBarVisibilityCallback(SetProgressBarVisibility);
				this.Invoke(d, new object[] { visibility });
			}
			else
			{
				this.progressBar1.Visible = false;
				this.ConvertButton.Enabled = true;
				this.checkBox1.Enabled = true;
				this.checkBox2.Enabled = true;
				this.checkBox3.Enabled = true;
				this.checkBox4.Enabled = true;
				this.checkBox5.Enabled = true;
				this.checkBox6.Enabled = true;
			}
		}

		private void label1_Click(object sender, EventArgs e)
		{

		}

		private void textBox1_TextChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Scans the whole buffer from startIndex in a single call and returns -1, so the caller's
		/// loop ends after this first call. Each tag beginning with &lt;RAYS or &lt;HROS closes the
		/// segment that began after the previous tag: the bytes in between go to a numbered temp
		/// file added to the shared holder. A segment ending at a stop tag is marked 1 and carries
		/// the latest start info and the stop info; others stay type 2. Bytes before the first tag
		/// are not written here.
		/// </summary>
		public static int GetRayBreak(int startIndex, byte[] bytes)
		{
			var length = bytes.Length;
			for (var b = startIndex; b < length - 4; b++)
			{
				if ((bytes[b] == '<' && bytes[b + 1] == 'R' && bytes[b + 2] == 'A' && bytes[b + 3] == 'Y' && bytes[b + 4] == 'S')
					|| (bytes[b] == '<' && bytes[b + 1] == 'H' && bytes[b + 2] == 'R' && bytes[b + 3] == 'O' && bytes[b + 4] == 'S'))
				{
					// The closing '>' is looked for within 100 bytes of the '<' and before the end
					// of the log; a tag without one in that span only sets containsPpkMarkers.
					for (int to = b + 4; to < b + 100 && to < length; to++)
					{
						if (bytes[to] == '>')
						{
							// tagText runs from the '<' up to but not including the '>'.
							string tagText = Encoding.ASCII.GetString(bytes, b, (to - b));
							SplittedRawFileInfo splittedRawFileInfo = null;

							backPos = b - 1;

							// Example: the previous tag ended at byte 99, so nextPos is 100; a tag
							// at b = 500 gives backPos 499 and writes 499 - 100 + 1 = 400 bytes,
							// offsets 100 to 499.
							if (rentelix.nextPos != 0)
							{
								rentelix.segmentCount++;
								string segmentFileName = System.IO.Path.GetTempPath() + rentelix.segmentCount.ToString() + ".tmp";
								GnssUtils.ByteArrayToFile(segmentFileName, bytes, rentelix.nextPos, (rentelix.backPos - rentelix.nextPos + 1));

								splittedRawFileInfo = new SplittedRawFileInfo();
								splittedRawFileInfo.rawFileName = segmentFileName;
								splittedRawFileInfo.id = rentelix.segmentCount;
								splittedRawFileInfo.recordType = 2;
								rentelix.splittedRawFileInfoHolder.splited_raw_files.Add(splittedRawFileInfo);
							}

							// A start tag only updates cRayStrInfo; the segment just written,
							// which ended at this tag, stays type 2.
							if (tagText.StartsWith("<RAYSTR") || tagText.StartsWith("<HROSTR"))
							{
								rentelix.cRayStrInfo = GnssUtils.decodeRayStr(tagText, b, to);
							}

							// A stop tag turns the segment just written, the one since the
							// previous tag, into a type 1 record holding the start tag's point
							// data and this stop tag's position; a stop tag that comes first has
							// no such segment.
							if (tagText.StartsWith("<RAYSTP") || tagText.StartsWith("<HROSTP"))
							{
								rentelix.cRayStpInfo = GnssUtils.decodeRayStp(tagText, b, to);
								if (splittedRawFileInfo != null)
								{
									splittedRawFileInfo.recordType = 1;
									splittedRawFileInfo.rayStpInfo = rentelix.cRayStpInfo;
									splittedRawFileInfo.rayStrInfo = rentelix.cRayStrInfo;
								}
							}
							// The next segment starts right after the '>'.
							rentelix.nextPos = to + 1;
							break;
						}
					}
					rentelix.containsPpkMarkers = true;
				}
			}
			return -1;
		}


		/// <summary>
		/// Runs on the worker thread; a fresh holder per run collects the segments, and the scan
		/// must finish first because it sets containsPpkMarkers, which picks the branch below.
		/// </summary>
		public void process_input_file(RawDataInfo rawDataInfo, string inputFileFullPath, string outputFileFullPath)
		{
			rentelix.splittedRawFileInfoHolder = new SplittedRawFileInfoHolder();
			rentelix.splittedRawFileInfoHolder.splited_raw_files = new List<SplittedRawFileInfo>();
			rentelix.splittedRawFileInfoHolder.rawDataInfo = rawDataInfo;
			rentelix.splittedRawFileInfoHolder.sourceFileFullPath = inputFileFullPath;



			byte[] bytes = File.ReadAllBytes(inputFileFullPath);
			int pos = 0;
			while ((pos = rentelix.GetRayBreak(pos, bytes)) > -1)
			{
				pos += 50;
			}




			rentelix.splittedRawFileInfoHolder.convertedFileFullPath = outputFileFullPath;

			// Logs with tags go to the kinematic build with the whole holder; type 117 logs
			// without tags stop here with a message after the controls are restored; the rest are
			// converted as one static session straight from the input file.
			if (rentelix.containsPpkMarkers)
			{
				GnssUtils.buildPpkFile(rentelix.splittedRawFileInfoHolder);
			}
			else
			{
				if (rawDataInfo.dataType.Equals("117"))
				{
					MessageBox.Show("Please use StaticToRinex", "Conversion Successful", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					SetProgressBarVisibility(true);
					return;
				}
				GnssUtils.convertStaticFile(rawDataInfo, inputFileFullPath, outputFileFullPath);
			}
			SetProgressBarVisibility(false);


			// The holder's converted path is the .21O path built by the Convert handler, so
			// Explorer opens the input's folder.
			if (MessageBox.Show("Do you want to open output directory?", "Conversion Successful", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				var dir = System.IO.Path.GetDirectoryName(rentelix.splittedRawFileInfoHolder.convertedFileFullPath);
				Process.Start("explorer", "\"" + dir + "\"");
			}
		}

		/// <summary>
		/// Removes the two executables written by the constructor; an access denial is swallowed so
		/// that closing the form does not fail on it.
		/// </summary>
		private void Form_FormClosed(object sender, FormClosedEventArgs e)
		{
			try
			{
				System.IO.File.Delete(System.IO.Path.GetTempPath() + "hemi2rnx.exe");
				System.IO.File.Delete(System.IO.Path.GetTempPath() + "convbin.exe");
			}
			catch (UnauthorizedAccessException)
			{
			}
		}



		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(rentelix));
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.ConvertButton = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.BrowseButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			this.checkBox4 = new System.Windows.Forms.CheckBox();
			this.checkBox5 = new System.Windows.Forms.CheckBox();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.checkBox6 = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
			// 
			// ConvertButton
			// 
			resources.ApplyResources(this.ConvertButton, "ConvertButton");
			this.ConvertButton.Name = "ConvertButton";
			this.ConvertButton.UseVisualStyleBackColor = true;
			this.ConvertButton.Click += new System.EventHandler(this.ConvertButton_Click);
			// 
			// textBox1
			// 
			resources.ApplyResources(this.textBox1, "textBox1");
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
			// 
			// BrowseButton
			// 
			resources.ApplyResources(this.BrowseButton, "BrowseButton");
			this.BrowseButton.Name = "BrowseButton";
			this.BrowseButton.UseVisualStyleBackColor = true;
			this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			this.label1.Click += new System.EventHandler(this.label1_Click);
			// 
			// checkBox1
			// 
			resources.ApplyResources(this.checkBox1, "checkBox1");
			this.checkBox1.Checked = true;
			this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.UseVisualStyleBackColor = true;
			// 
			// checkBox2
			// 
			resources.ApplyResources(this.checkBox2, "checkBox2");
			this.checkBox2.Checked = true;
			this.checkBox2.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.UseVisualStyleBackColor = true;
			// 
			// checkBox3
			// 
			resources.ApplyResources(this.checkBox3, "checkBox3");
			this.checkBox3.Checked = true;
			this.checkBox3.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox3.Name = "checkBox3";
			this.checkBox3.UseVisualStyleBackColor = true;
			// 
			// checkBox4
			// 
			resources.ApplyResources(this.checkBox4, "checkBox4");
			this.checkBox4.Checked = true;
			this.checkBox4.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox4.Name = "checkBox4";
			this.checkBox4.UseVisualStyleBackColor = true;
			// 
			// checkBox5
			// 
			resources.ApplyResources(this.checkBox5, "checkBox5");
			this.checkBox5.Checked = true;
			this.checkBox5.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox5.Name = "checkBox5";
			this.checkBox5.UseVisualStyleBackColor = true;
			// 
			// progressBar1
			// 
			resources.ApplyResources(this.progressBar1, "progressBar1");
			this.progressBar1.MarqueeAnimationSpeed = 10;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar1.Value = 50;
			// 
			// checkBox6
			// 
			resources.ApplyResources(this.checkBox6, "checkBox6");
			this.checkBox6.Checked = true;
			this.checkBox6.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox6.Name = "checkBox6";
			this.checkBox6.UseVisualStyleBackColor = true;
			// 
			// rentelix
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.checkBox6);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.checkBox5);
			this.Controls.Add(this.checkBox4);
			this.Controls.Add(this.checkBox3);
			this.Controls.Add(this.checkBox2);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.ConvertButton);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.BrowseButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.Name = "rentelix";
			this.Load += new System.EventHandler(this.rentelix_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
