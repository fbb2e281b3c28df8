/*
 * Stand-in for the Hemisphere binary to RINEX converter (version 0.1.4) that the form embeds and
 * writes to the temp folder as hemi2rnx.exe; that program can't be had here. Called as
 * -V302 "<input>" "<output>". The decoding is handed to Debian's RTKLIB convbin
 * (/usr/bin/convbin, package rtklib). This program then writes <output> in the converter's header
 * layout, which lineChanger_hemi rewrites by line number: line 2 PGM / RUN BY / DATE, lines 3 to 9
 * MARKER NAME to ANTENNA: DELTA H/E/N, then the rest of the header and the epochs unchanged. Once
 * the output is closed it prints "Total Engine Run Time".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

static class Program
{
	static readonly string[] markerLabels =
	{
		"MARKER NAME", "MARKER NUMBER", "OBSERVER / AGENCY", "REC # / TYPE / VERS",
		"ANT # / TYPE", "APPROX POSITION XYZ", "ANTENNA: DELTA H/E/N",
	};

	static string Label(string line)
	{
		return line.Length > 60 ? line.Substring(60).Trim() : "";
	}

	static int Main(string[] args)
	{
		Stopwatch runTime = Stopwatch.StartNew();
		string input = args[1];
		string output = args[2];
		string decoded = Path.GetTempFileName();
		try
		{
			Process convbin = Process.Start(new ProcessStartInfo("/usr/bin/convbin",
				"-v 3.02 -os -od -r hemis -o \"" + decoded + "\" \"" + input + "\"") { UseShellExecute = false });
			convbin.WaitForExit();
			if (convbin.ExitCode != 0)
				return convbin.ExitCode;

			string[] lines = File.ReadAllLines(decoded);
			int headerEnd = Array.FindIndex(lines, line => Label(line) == "END OF HEADER");
			List<string> rest = lines.Take(headerEnd + 1).Skip(1).ToList();
			string comment = rest.First(line => Label(line) == "COMMENT");
			string pgm = rest.First(line => Label(line) == "PGM / RUN BY / DATE");
			rest.Remove(comment);
			rest.Remove(pgm);
			List<string> front = new List<string> { lines[0], comment, "hemi2rnx_0.1.4".PadRight(20) + pgm.Substring(20) };
			foreach (string label in markerLabels)
			{
				string line = rest.FirstOrDefault(l => Label(l) == label) ?? new string(' ', 60) + label;
				rest.Remove(line);
				front.Add(line);
			}
			File.WriteAllLines(output, front.Concat(rest).Concat(lines.Skip(headerEnd + 1)));
		}
		finally
		{
			File.Delete(decoded);
		}
		Console.WriteLine("Total Engine Run Time: " + runTime.Elapsed.TotalSeconds.ToString("0.000") + " s");
		return 0;
	}
}
