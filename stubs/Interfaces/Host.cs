// Stand-in for the host's plug-in contract, TALLENEX.Interfaces: the attribute the host finds a plug-in by,
// the calls it makes, the options it hands over, its BackgroundWorker and its output window (here the console).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using TALLENEX.StruCam;

namespace TALLENEX.Interfaces
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
        public PluginAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>A plug-in: the host runs one of these on its BackgroundWorker, with the options as e.Argument.</summary>
    public interface IPlugIn
    {
        void RunCmd(object sender, DoWorkEventArgs e);

        void RunOptions(object sender, DoWorkEventArgs e);
    }

    public delegate void OutputTextEventHandler(string text);

    public delegate void ProgressEventHandler(int percent);

    public interface ITextOutput
    {
        event OutputTextEventHandler OutputTextEvent;

        event ProgressEventHandler ProgressEvent;
    }

    /// <summary>The options of RunCmd: the model's folder, the output folder, and optionally the CAM folder and the par file.</summary>
    public class CommandOptions
    {
        public string ModelName { get; set; }
        public string OutputDirectory { get; set; }
        public string CamFileLocation { get; set; }
        public string ParFileName { get; set; }
    }

    /// <summary>The options of RunOptions: what the host has loaded already; a null handle is loaded by the plug-in.</summary>
    public class ObjectOptions
    {
        public string InstallationDirectory { get; set; }
        public string Token { get; set; }
        public string ModelName { get; set; }
        public string OutputDirectory { get; set; }
        public string CamFileLocation { get; set; }
        public string ContractName { get; set; }
        public object ParObject { get; set; }
        public List<MarkRecord> MarkRecordList { get; set; }
        public StandardFlats StdFlats { get; set; }
        public StocksizeCatalog Catalog { get; set; }
        public CounterSunkGeometry CounterSunk { get; set; }
    }

    /// <summary>The host's worker that runs the plug-in.</summary>
    public static class Plugin
    {
        public static BackgroundWorker PostProcessorWorker { get; set; }
    }

    /// <summary>The host's output window: the console.</summary>
    public static class Output
    {
        public static void OutputMessage(string message, bool newLine)
        {
            Console.Write(newLine ? message + Environment.NewLine : message);
        }

        /// <summary>A line in a colour: red marks an error.</summary>
        public static void OutputMessage(string message, Color color, bool newLine)
        {
            if (Enum.TryParse(color.Name, out ConsoleColor consoleColor))
            {
                Console.ForegroundColor = consoleColor;
            }

            OutputMessage(message, newLine);
            Console.ResetColor();
        }
    }
}
