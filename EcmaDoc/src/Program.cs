/*
 * Command-line entry point that takes a project definition file path, checks that the file exists,
 * builds a Project from it and runs its "Process project" operation, printing each new step name
 * as progress arrives. The exit code is set without ending the process, so Main returns normally:
 * 0 on success, 1 on a missing file or any exception. On failure only the innermost exception is
 * logged (message and stack trace) and its message printed.
 */
using System;
using System.IO;
using EcmaDoc.Core;
using System.Reflection;

namespace EcmaDoc
{
    class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length == 0 || string.IsNullOrEmpty(args[0]))
            {
                ShowHelp();
                return;
            }

            var projectFile = args[0];

            if (!File.Exists(projectFile))
            {
                ShowError("The specified project file '{0}' doesn't exist", projectFile);
                Exit(1);
                return;
            }

            try
            {
                var project = Project.Create(projectFile);
                // Subscribing before ExecuteOperation is needed so progress events raised during
                // the run reach the console.
                project.ProcessProgress += OnProjectProgress;
				project.ExecuteOperation ("Process project");

                Console.WriteLine("Done");
                Exit(0);
            }
            catch (Exception exc)
            {
                Exception ex = exc;
                // Walks to the innermost exception, so messages of any wrapping exceptions are
                // discarded.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                Log.WriteLine(LogCategory.Error, ex.Message);
                Log.WriteLine(LogCategory.Error, ex.StackTrace);
                Console.WriteLine(ex.Message);
                Exit(1);
            }
        }

        /// <summary>
        /// Last printed step name, so repeated progress events for one step print a single line;
        /// starts null, so a first non-null step prints.
        /// </summary>
        private static string lastOperation;

        private static void OnProjectProgress(object sender, ProjectOperationProgressEventArgs e)
        {
            if (lastOperation != e.CurrentStepName)
            {
                Console.WriteLine("Step {0} of {1}: {2}", e.StepNumber, e.StepCount, e.CurrentStepName);
            }

            lastOperation = e.CurrentStepName;
        }

        private static void ShowError(string message, params object[] args)
        {
            Console.WriteLine(string.Format(message, args));
        }

        static string ProgramName
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name.ToLower(); }
        }

        private static void ShowUsage()
        {
            Console.WriteLine("{0} project_file", ProgramName);
            Console.WriteLine();
            Console.WriteLine("  project_file     The path to the project definition file.");
        }

        private static void ShowDescription()
        {
            Console.WriteLine("Generates API documentation as HTML document out of JavaScript source files.");
            Console.WriteLine();
        }

        private static void ShowHelp()
        {
            ShowDescription();
            ShowUsage();
        }

        private static void Exit(int code)
        {
            // Only records the code reported when Main returns, which is why callers return right
            // after.
            Environment.ExitCode = code;
        }
    }
}
