/*
 * Stand-in for RTKLIB's convbin.exe, which the form embeds and writes to the temp folder; that
 * Windows build can't be had here. This small program hands its arguments unchanged to Debian's
 * RTKLIB convbin (/usr/bin/convbin, package rtklib), lets its output pass through, and returns its
 * exit code.
 */
using System.Diagnostics;
using System.Linq;

static class Program
{
	static int Main(string[] args)
	{
		string arguments = string.Join(" ", args.Select(a => "\"" + a + "\""));
		Process convbin = Process.Start(new ProcessStartInfo("/usr/bin/convbin", arguments) { UseShellExecute = false });
		convbin.WaitForExit();
		return convbin.ExitCode;
	}
}
