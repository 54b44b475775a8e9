// Stand-in for the host's TALLENEX.StruCam library: a model's files. A model is a folder:
//   model.par                  DATASET <data set>, CONTRACT <contract> (a par file)
//   cam/<mark>.cam             one CAM file a mark (CamFileStruCad)
//   flats.dat                  standard flats, a line each: <width> <thickness>
//   catalog/dstv.cat           stock-size catalog, a line each: <stock size> <catalog name>
//   data/countersunkholes.dat  countersinks, a line each: <bolt dia> <hole dia> <head dia> <hole depth> <angle>
// The global StruCad folder (environment variable STRUCAD_GLOBAL) holds Par_<data set>/dstv.par.
// In the .dat and .cat files, blank lines and lines starting with # are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TALLENEX.StruCam.Utility;

namespace TALLENEX.StruCam
{
    public static class StruCamConstants
    {
        public const string CAMFILEEXTENSION = ".cam";
    }

    public class MarkRecord
    {
        public string MarkName { get; set; }
    }

    public static class StruCadHelper
    {
        /// <summary>The global StruCad folder, from the STRUCAD_GLOBAL setting; empty where unset.</summary>
        public static string GetGlobalStrucadFolder()
        {
            return Environment.GetEnvironmentVariable("STRUCAD_GLOBAL") ?? string.Empty;
        }
    }

    /// <summary>The model's own par file, model.par.</summary>
    public class ModelPar
    {
        private readonly string mModel;

        public ModelPar(string model)
        {
            mModel = model;
        }

        public string DataSet { get; private set; } = string.Empty;

        public string Contract { get; private set; } = string.Empty;

        public bool Read()
        {
            ParData parData = new ParData(Path.Combine(mModel, "model.par"));
            if (!parData.Load())
            {
                return false;
            }

            DataSet = parData.GetParameterValue("DATASET");
            Contract = parData.GetParameterValue("CONTRACT");
            return true;
        }
    }

    public static class ProgramHelper
    {
        public static string GetStrDateTime(DateTime dateTime)
        {
            return dateTime.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>The folder of a run's NC1 files, created: output folder/model name/date and time.</summary>
        public static string GetPath(string outputDirectory, string model, string dateTime, Piece piece)
        {
            string path = Path.Combine(outputDirectory, Path.GetFileName(model.TrimEnd('/', '\\')), dateTime);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Adds a mark for each CAM file of the CAM folder, in name order.</summary>
        public static void LoadMarksList(string model, string camFolder, List<MarkRecord> marks)
        {
            if (Directory.Exists(camFolder))
            {
                marks.AddRange(Directory.GetFiles(camFolder, "*" + StruCamConstants.CAMFILEEXTENSION)
                    .Select(Path.GetFileNameWithoutExtension).OrderBy(name => name, StringComparer.Ordinal)
                    .Select(name => new MarkRecord { MarkName = name }));
            }
        }

        /// <summary>The lines of a data file split into fields; null where the file is missing.</summary>
        internal static List<string[]> ReadFields(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return null;
            }

            return File.ReadAllLines(fileName).Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToList();
        }

        internal static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The standard flats (bar widths and thicknesses) that a plate can be cut from.</summary>
    public class StandardFlats
    {
        public enum FlatMatch { NoMatch, Match, MatchReversed }

        private readonly string mFolder;
        private List<string[]> mFlats = new List<string[]>();

        public StandardFlats(string folder)
        {
            mFolder = folder;
        }

        public bool Read()
        {
            mFlats = ProgramHelper.ReadFields(Path.Combine(mFolder, "flats.dat"));
            return mFlats != null;
        }

        /// <summary>Match where a flat's width is the plate's width, MatchReversed where it is the plate's length.</summary>
        public FlatMatch FindFirstFlatOfPair(double length, double width, double thickness, double tolerance)
        {
            foreach (string[] flat in mFlats)
            {
                if (Checks.TolEQ(ProgramHelper.Number(flat[1]), thickness, tolerance))
                {
                    double flatWidth = ProgramHelper.Number(flat[0]);
                    if (Checks.TolEQ(flatWidth, width, tolerance))
                    {
                        return FlatMatch.Match;
                    }

                    if (Checks.TolEQ(flatWidth, length, tolerance))
                    {
                        return FlatMatch.MatchReversed;
                    }
                }
            }

            return FlatMatch.NoMatch;
        }
    }

    /// <summary>The DSTV names of stock sizes.</summary>
    public class StocksizeCatalog
    {
        private readonly Dictionary<string, string> mNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public bool Load(string fileName)
        {
            List<string[]> lines = ProgramHelper.ReadFields(fileName);
            foreach (string[] fields in lines ?? new List<string[]>())
            {
                mNames[fields[0]] = string.Join(" ", fields.Skip(1));
            }

            return lines != null;
        }

        public bool GetCatalogName(string stockSize, out string catalogName)
        {
            return mNames.TryGetValue(stockSize, out catalogName);
        }
    }

    public class CounterSunkGeometryRecord
    {
        public double BoltDiameter { get; set; }
        public double HoleDiameter { get; set; }
        public double HeadDiameter { get; set; }
        public double HoleDepth { get; set; }
        public double Angle { get; set; }
    }

    /// <summary>The countersink of each hole diameter.</summary>
    public class CounterSunkGeometry
    {
        private readonly List<CounterSunkGeometryRecord> mRecords = new List<CounterSunkGeometryRecord>();

        public bool Load(string fileName)
        {
            List<string[]> lines = ProgramHelper.ReadFields(fileName);
            foreach (double[] values in (lines ?? new List<string[]>()).Select(fields => fields.Select(ProgramHelper.Number).ToArray()))
            {
                mRecords.Add(new CounterSunkGeometryRecord { BoltDiameter = values[0], HoleDiameter = values[1], HeadDiameter = values[2], HoleDepth = values[3], Angle = values[4] });
            }

            return lines != null;
        }

        public bool GetGeometryRecord(Hole hole, out CounterSunkGeometryRecord record)
        {
            record = mRecords.FirstOrDefault(candidate => Checks.TolEQ(candidate.HoleDiameter, hole.Diameter, 0.01));
            return record != null;
        }
    }
}
