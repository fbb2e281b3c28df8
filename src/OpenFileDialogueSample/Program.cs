/*
 * Starts the application with visual styles enabled and runs the converter form on the STA main
 * thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace OpenFileDialogueSample
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new rentelix());
		}
	}
}
