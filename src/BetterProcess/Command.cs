/*
 * Runs one outside program without a window and reports each line it prints, on standard output
 * or standard error, through StatusReport. Run returns once the program has exited and every line
 * has been reported, or when the timeout in milliseconds ends.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace BetterProcess
{
	public class Command
	{
		private readonly string program;
		private readonly string arguments;
		private readonly int timeout;

		public event EventHandler<CommandEventArgs> StatusReport;

		public Command(string program, string arguments, int timeout)
		{
			this.program = program;
			this.arguments = arguments;
			this.timeout = timeout;
		}

		public void Run()
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments)
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			// Each stream ends with a null line; both ends counted means every line was reported.
			CountdownEvent streamsEnded = new CountdownEvent(2);
			Process process = new Process { StartInfo = startInfo };
			DataReceivedEventHandler report = (s, e) =>
			{
				if (e.Data == null)
					streamsEnded.Signal();
				else
					StatusReport?.Invoke(this, new CommandEventArgs { Message = e.Data });
			};
			process.OutputDataReceived += report;
			process.ErrorDataReceived += report;
			process.Start();
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			if (streamsEnded.Wait(timeout))
				process.WaitForExit();
		}
	}
}
