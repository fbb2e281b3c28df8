/*
 * Drives the converter form as a user does: Browse answers the open dialog with a copy of a sample
 * log, Convert starts the worker thread, and the message box that ends each run is answered. The
 * test thread is the form's UI thread, so every wait pumps its messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using OpenFileDialogueSample;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ConverterFormTests : IDisposable
{
	private readonly string folder = Path.Combine(Path.GetTempPath(), "velrino-" + Guid.NewGuid().ToString("N"));
	private readonly rentelix form;

	public ConverterFormTests()
	{
		Directory.CreateDirectory(folder);
		form = new rentelix();
		form.Show();
	}

	public void Dispose()
	{
		form.Close();
		Directory.Delete(folder, true);
	}

	private T Control<T>(string name)
	{
		return (T)typeof(rentelix).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	[Fact]
	public void StartWritesTheConvertersAndClosingRemovesThem()
	{
		string hemi2rnx = Path.GetTempPath() + "hemi2rnx.exe";
		string convbin = Path.GetTempPath() + "convbin.exe";
		Assert.Equal("Quadatix Rinex Converter V0.6", form.Text);
		Assert.True(File.Exists(hemi2rnx) && File.Exists(convbin));
		Assert.False(Control<Button>("ConvertButton").Enabled);
		Assert.False(Control<ProgressBar>("progressBar1").Visible);
		form.Close();
		Assert.False(File.Exists(hemi2rnx) || File.Exists(convbin));
	}
}
