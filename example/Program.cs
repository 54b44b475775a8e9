// The host's part, as StruCad plays it: load the plug-in's assembly, find the class marked [Plugin("CAMDSTV")],
// hand it a BackgroundWorker and run RunCmd (or RunOptions) on it.
//   CamDstv.Example <model folder> <output folder> [<CAM folder> [<par file>]]     RunCmd
//   CamDstv.Example --options <model folder> <output folder>                    RunOptions
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TALLENEX.Interfaces;
using TALLENEX.StruCam;

namespace CamDstv.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Only a first argument of exactly "--options" selects RunOptions; the remaining
            // values then shift down by one, so the folders are read from the same positions in
            // both modes.
            bool runOptions = args.Length > 0 && args[0] == "--options";
            string[] values = runOptions ? args.Skip(1).ToArray() : args;
            // The model folder and the output folder are required; with fewer values the usage
            // text is printed and the program exits with 2 before any assembly is loaded.
            if (values.Length < 2)
            {
                Console.Error.WriteLine("usage: CamDstv.Example [--options] <model folder> <output folder> [<CAM folder> [<par file>]]");
                return 2;
            }

            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "CamDstv.dll"));
            // First throws if no type carries a PluginAttribute named "CAMDSTV"; GetTypes also
            // throws if any type in the assembly fails to load.
            Type pluginType = assembly.GetTypes().First(type => type.GetCustomAttribute<PluginAttribute>()?.Name == "CAMDSTV");
            IPlugIn plugin = (IPlugIn)Activator.CreateInstance(pluginType);

            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // The worker is set here before the run, so code that reads Plugin.PostProcessorWorker
            // gets the worker the plug-in runs on.
            Plugin.PostProcessorWorker = worker;
            worker.ProgressChanged += (sender, e) => Console.WriteLine($"Progress {e.ProgressPercentage}%");
            bool cancelled = false;
            // Setting e.Cancel keeps Ctrl+C from ending the process; instead it asks the worker to
            // stop, and the flag turns the finished run into exit code 1.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; cancelled = true; worker.CancelAsync(); };

            string model = values[0];
            // When no CAM folder is given, RunOptions falls back to a "cam" subfolder of the model
            // folder, while RunCmd below receives null.
            string camFolder = values.Length > 2 ? values[2] : Path.Combine(model, "cam");
            object options;
            if (runOptions)
            {
                List<MarkRecord> marks = new List<MarkRecord>();
                ProgramHelper.LoadMarksList(model, camFolder, marks);
                worker.DoWork += plugin.RunOptions;
                // Only the properties set here are passed on; each run gets a fresh GUID as its
                // Token.
                options = new ObjectOptions
                {
                    InstallationDirectory = model,
                    Token = Guid.NewGuid().ToString(),
                    ModelName = model,
                    OutputDirectory = values[1],
                    CamFileLocation = camFolder,
                    MarkRecordList = marks,
                };
            }
            else
            {
                // Exactly one handler is attached to DoWork, so each run calls either RunCmd or
                // RunOptions, never both.
                worker.DoWork += plugin.RunCmd;
                options = new CommandOptions
                {
                    ModelName = model,
                    OutputDirectory = values[1],
                    CamFileLocation = values.Length > 2 ? values[2] : null,
                    ParFileName = values.Length > 3 ? values[3] : null,
                };
            }

            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The handler is attached before RunWorkerAsync so completion cannot be missed;
                // e.Error holds any exception thrown by the DoWork handler.
                worker.RunWorkerCompleted += (sender, e) => { error = e.Error; done.Set(); };
                worker.RunWorkerAsync(options);
                // A console app has no synchronization context, so RunWorkerCompleted fires on a
                // pool thread and this wait cannot deadlock.
                done.Wait();
            }

            // An error takes precedence over cancellation; both exit with 1, while a clean run
            // exits with 0.
            if (error != null)
            {
                Console.Error.WriteLine("Error: " + error.Message);
                return 1;
            }

            if (cancelled)
            {
                Console.Error.WriteLine("Cancelled");
                return 1;
            }

            return 0;
        }
    }
}
