using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using TALLENEX.CamDstv;
using TALLENEX.Interfaces;
using TALLENEX.StruCam;
using TALLENEX.StruCam.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CamDstv.Tests
{
    /// <summary>What the tests share: folders of their own, the host's worker, pieces read from CAM text, NC1 files.</summary>
    internal static class Host
    {
        /// <summary>
        /// The header checks read these values back: mark B1, grade S355, quantity 2, length 3000,
        /// and the first two section dimensions, 251.4 and 146.1.
        /// </summary>
        public const string Beam = "MARK B1\nSECTION UB 254x146x31 251.4 146.1 8.6 6.0 7.6\nLENGTH 3000\nGRADE S355\nQUANTITY 2\n";

        public static string NewFolder()
        {
            // Each call gets a new GUID folder, so files left by one test never turn up in
            // another.
            string folder = Path.Combine(Path.GetTempPath(), "camdstv-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A model folder holding the files given as pairs of a relative path and its text.</summary>
        public static string Model(params string[] files)
        {
            string folder = NewFolder();
            // Files come in pairs of path and text. An odd count throws at files[index + 1].
            for (int index = 0; index < files.Length; index += 2)
            {
                string path = Path.Combine(folder, files[index]);
                // Creates any folders in the relative path, such as cam or PAR, before the file is
                // written.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, files[index + 1]);
            }

            return folder;
        }

        /// <summary>Runs a job on a BackgroundWorker, as the host does, and returns what it printed.</summary>
        public static string Run(DoWorkEventHandler job, object options)
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // Set before RunWorkerAsync, so the job finds this worker there from its first line.
            Plugin.PostProcessorWorker = worker;
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Console.Out is process-wide, which is why the assembly turns off test
            // parallelisation.
            Console.SetOut(output);
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                worker.DoWork += job;
                // An exception thrown by the job does not reach the caller. It arrives here as
                // e.Error and is asserted only after the console is restored.
                worker.RunWorkerCompleted += (sender, e) => { error = e.Error; done.Set(); };
                worker.RunWorkerAsync(options);
                done.Wait();
            }

            // Restored before the assert, so a failing job does not leave later tests writing into
            // this StringWriter.
            Console.SetOut(console);
            Assert.Null(error);
            return output.ToString();
        }

        /// <summary>The NC1 files under a folder, by name.</summary>
        public static string[] Nc1Files(string folder)
        {
            // Searches subfolders and returns bare names, so a file written one level down still
            // counts. A folder that was never made gives an empty array.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(name => name).ToArray() : new string[0];
        }

        public static Piece Piece(string cam)
        {
            string file = Path.Combine(NewFolder(), "piece.cam");
            File.WriteAllText(file, cam);
            CamFileStruCad camFile = new CamFileStruCad();
            Piece piece = new Piece();
            // Process runs only if Load succeeded.
            Assert.True(camFile.Load(file) && camFile.Process(piece));
            return piece;
        }

        public static ParDstv Par(string text)
        {
            string file = Path.Combine(NewFolder(), "dstv.par");
            File.WriteAllText(file, text);
            ParDstv settings = new ParDstv();
            Assert.True(settings.Read(file));
            return settings;
        }

        /// <summary>The lines of the NC1 file that the plug-in writes for the piece of the CAM text.</summary>
        public static string[] Nc1(string cam, ParDstv settings, CamDstvPostProcessor plugin = null)
        {
            string file = Path.Combine(NewFolder(), "B1.nc1");
            (plugin ?? new CamDstvPostProcessor()).ProcessPiece(Piece(cam), file, settings);
            return File.ReadAllLines(file);
        }

        /// <summary>The lines of every block of that name, without their indent.</summary>
        public static string[] Block(string[] lines, string name)
        {
            string block = null;
            return lines.Where(line =>
            {
                // A line without a two-space indent names a block and is not returned itself.
                // Lines before the first such line are dropped. Blocks that share a name are
                // merged.
                if (!line.StartsWith("  "))
                {
                    block = line;
                    return false;
                }

                return block == name;
            }).Select(line => line.Trim()).ToArray();
        }

        /// <summary>A line's fields, split at blanks.</summary>
        public static string[] Fields(string line)
        {
            // Runs of blanks used for alignment give no empty fields. A value glued to its flag,
            // such as "100.00w", stays one field.
            return line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
