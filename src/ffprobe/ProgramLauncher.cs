using System;
using System.Diagnostics;
using System.Text;

namespace ffprobe
{
	/// <summary>
	/// Runs a command-line tool and keeps what its last launch printed.
	/// </summary>
	public static class ProgramLauncher
	{
		//standard output and standard error of the last launch, as they came
		public static string AllOutput = string.Empty;
		//the exception of the last launch that could not run, else null
		public static Exception Error = null;

		/// <summary>
		/// Starts the program, found the way the system finds programs, with no window, waits for
		/// it to end and returns its standard output, each line ending in Environment.NewLine.
		/// </summary>
		public static string LaunchProgram(string program, string arguments)
		{
			StringBuilder output = new StringBuilder();
			StringBuilder all = new StringBuilder();
			AllOutput = string.Empty;
			Error = null;
			try
			{
				using (Process p = new Process())
				{
					p.StartInfo = new ProcessStartInfo(program, arguments)
					{
						UseShellExecute = false,
						CreateNoWindow = true,
						RedirectStandardOutput = true,
						RedirectStandardError = true,
						StandardOutputEncoding = Encoding.UTF8,
						StandardErrorEncoding = Encoding.UTF8
					};
					p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (all) { output.Append(e.Data + Environment.NewLine); all.Append(e.Data + Environment.NewLine); } };
					p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (all) { all.Append(e.Data + Environment.NewLine); } };
					p.Start();
					p.BeginOutputReadLine();
					p.BeginErrorReadLine();
					//the parameterless wait also waits for both readers to reach the end
					p.WaitForExit();
				}
			}
			catch (Exception ex)
			{
				Error = ex;
			}
			lock (all)
			{
				AllOutput = all.ToString();
				return output.ToString();
			}
		}
	}
}
