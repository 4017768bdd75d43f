/*
 * Runs the built program as a separate process and checks its console output and exit code. A
 * further test checks that the steps of an operation keep the order in which they were added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EcmaDoc.Core;
using Xunit;

namespace EcmaDoc.Tests
{
	public class ProgramTests
	{
		/// <summary>
		/// Runs the built EcmaDoc.exe under Mono, as the README's start command does.
		/// </summary>
		internal static string Run(string arguments, out int exitCode)
		{
			var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EcmaDoc.exe");
			var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				WorkingDirectory = Path.GetTempPath()
			};
			// MONO_IOMAP=all lets Mono match paths regardless of case and separator style.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (var process = Process.Start(info))
			{
				// Standard output is read to its end before waiting, so the child cannot block on
				// a full output pipe.
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				exitCode = process.ExitCode;
				return output;
			}
		}

		[Fact]
		public void NoArgumentPrintsDescriptionAndUsage()
		{
			int exitCode;
			var output = Run("", out exitCode);

			Assert.Equal(0, exitCode);
			Assert.Contains("Generates API documentation", output);
			Assert.Contains("ecmadoc project_file", output);
		}

		[Fact]
		public void MissingProjectFileIsReported()
		{
			int exitCode;
			var output = Run("no-such.xml", out exitCode);

			Assert.Equal(1, exitCode);
			Assert.Equal("The specified project file 'no-such.xml' doesn't exist", output.Trim());
		}

		[Fact]
		public void StepsKeepTheOrderInWhichTheyWereAdded()
		{
			// The names are deliberately not sorted, so any reordering of the steps would change
			// the name found at some index.
			var names = new[] { "Zeta", "Alpha", "Mid", "Beta" };
			var steps = new Dictionary<string, Action>();
			foreach (var name in names)
			{
				steps.Add(name, () => { });
			}
			// StepNumber is StepIndex plus one, and CurrentStepName is the name of the step at
			// that index.
			var progress = new ProjectOperationProgressEventArgs("p", new ProjectOperation("op", steps));

			for (int i = 0; i < names.Length; i++)
			{
				progress.StepIndex = i;
				Assert.Equal(i + 1, progress.StepNumber);
				Assert.Equal(names[i], progress.CurrentStepName);
			}
			Assert.Equal(names.Length, progress.StepCount);
		}
	}
}
