/*
 * Runs the post-processor end to end the way the host does, through RunCmd and RunOptions on
 * throwaway model folders, and also calls ParDstv reading, ProcessPiece and the two notch
 * standards directly on CAM text. Model folders and par settings come from the Host helpers. Each
 * test reads back the NC1 lines it needs by block name and field. The global par folder is passed
 * through the STRUCAD_GLOBAL environment variable, which a test sets before running a job that
 * needs it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TALLENEX.CamDstv;
using TALLENEX.Interfaces;
using TALLENEX.StruCam;
using Xunit;

namespace CamDstv.Tests
{
    /// <summary>One test a job, through the plug-in as the host starts it.</summary>
    public class JobTests
    {
        /// <summary>
        /// A web outline with a 100 by 51.4 step cut from one corner, spanning x 2900 to 3000 and y
        /// 200 to 251.4. It has six points, so the notch test can tell how each standard writes the
        /// step.
        /// </summary>
        private const string NotchedWeb = "PROFILE OuterProfile Back\nPOINT 0 0\nPOINT 3000 0\nPOINT 3000 200\nPOINT 2900 200\nPOINT 2900 251.4\nPOINT 0 251.4\n";

        [Fact]
        public void RunCmdWritesAFileAMarkUnderTheModelsParFileAndSummarisesTheFailures()
        {
            // X1 cannot be read and Z1 has a section with no DSTV code, so only B1 should reach an
            // NC1 file. B1's second hole is a Marking, which POPMARK OFF drops.
            string model = Host.Model(
                "model.par", "DATASET UK\n",
                "flats.dat", "100 10\n",
                "PAR/dstv.par", "FILENAME abc\nPOPMARK OFF\n",
                "cam/B1.cam", Host.Beam + "HOLE Fron 100 50 22\nHOLE Fron 200 50 10 tool=Marking\n",
                "cam/X1.cam", "not a CAM file\n",
                "cam/Z1.cam", Host.Beam.Replace("SECTION UB", "SECTION ZED"));
            string output = Path.Combine(model, "out");
            // The variable is process-wide and may be left set by another test, so the global par
            // lookup is pointed at a fresh folder first.
            Environment.SetEnvironmentVariable("STRUCAD_GLOBAL", Host.NewFolder());

            string printed = Host.Run(new CamDstvPostProcessor().RunCmd, new CommandOptions { ModelName = model, OutputDirectory = output });

            // The extension comes from FILENAME abc, and the failed marks leave no file of their
            // own.
            Assert.Equal(new[] { "B1.abc" }, Host.Nc1Files(output));
            // Only one BO line remains: the 22 mm hole is kept and the Marking hole is not
            // written.
            Assert.Single(Host.Block(File.ReadAllLines(Directory.GetFiles(output, "B1.abc", SearchOption.AllDirectories)[0]), "BO"));
            // A failing mark is still announced before its error is reported.
            Assert.Contains("Processing mark Z1", printed);
            // X1 and Z1 make two errors. Each is listed as the mark name, a tab and the message.
            Assert.Contains("Number of errors found: 2", printed);
            Assert.Contains("X1\tCannot open the CAM file", printed);
            Assert.Contains("Z1\tSection shape has no DSTV profile code", printed);
        }

        [Fact]
        public void RunOptionsWritesTheHandedMarksOnlyForAGuidToken()
        {
            // X1 is again unreadable, so the GUID run must still write B1 and report X1.
            string model = Host.Model(
                "flats.dat", "100 10\n",
                "catalog/dstv.cat", "254x146x31 UB254*146*31\n",
                "data/countersunkholes.dat", "20 22 40 12 90\n",
                "Par/dstv.par", "FILENAME nc1\n",
                "cam/B1.cam", Host.Beam,
                "cam/X1.cam", "not a CAM file\n");
            string output = Path.Combine(model, "out");
            // Builds the same options for both runs, so that only the token differs.
            ObjectOptions Options(string token) => new ObjectOptions
            {
                InstallationDirectory = model,
                Token = token,
                ModelName = model,
                OutputDirectory = output,
                CamFileLocation = Path.Combine(model, "cam"),
                MarkRecordList = new List<MarkRecord> { new MarkRecord { MarkName = "B1" }, new MarkRecord { MarkName = "X1" } },
            };

            // A token that does not parse as a GUID stops the run before anything is printed or
            // written.
            Assert.Empty(Host.Run(new CamDstvPostProcessor().RunOptions, Options("not-a-guid")));
            Assert.Empty(Host.Nc1Files(output));

            // With a real GUID, the marks in MarkRecordList are read from CamFileLocation and
            // processed.
            string printed = Host.Run(new CamDstvPostProcessor().RunOptions, Options(Guid.NewGuid().ToString()));

            Assert.Equal(new[] { "B1.nc1" }, Host.Nc1Files(output));
            Assert.Contains("X1\tCannot open the CAM file", printed);
        }

        [Fact]
        public void AModelWithoutAParFileGetsTheGlobalOneOfItsDataSet()
        {
            // The global tree holds the par file under Par_UK, matching DATASET UK in the model
            // below.
            string global = Host.Model("Par_UK/dstv.par", "FILENAME xyz\n");
            // The model names its data set but has no par file of its own.
            string model = Host.Model("model.par", "DATASET UK\n", "flats.dat", "100 10\n", "catalog/dstv.cat", "", "data/countersunkholes.dat", "", "cam/B1.cam", Host.Beam);
            Environment.SetEnvironmentVariable("STRUCAD_GLOBAL", global);

            // Both entry points run in turn on the same model, each with its own output folder.
            Host.Run(new CamDstvPostProcessor().RunCmd, new CommandOptions { ModelName = model, OutputDirectory = Path.Combine(model, "out") });
            Host.Run(new CamDstvPostProcessor().RunOptions, new ObjectOptions
            {
                InstallationDirectory = model,
                Token = Guid.NewGuid().ToString(),
                ModelName = model,
                OutputDirectory = Path.Combine(model, "options"),
                CamFileLocation = Path.Combine(model, "cam"),
                MarkRecordList = new List<MarkRecord> { new MarkRecord { MarkName = "B1" } },
            });

            // After the runs, the global file's text appears in the model under both PAR and Par,
            // unchanged.
            Assert.Equal("FILENAME xyz\n", File.ReadAllText(Path.Combine(model, "PAR", "dstv.par")));
            Assert.Equal("FILENAME xyz\n", File.ReadAllText(Path.Combine(model, "Par", "dstv.par")));
            // Both runs took FILENAME xyz from that copied file.
            Assert.Equal(new[] { "B1.xyz" }, Host.Nc1Files(Path.Combine(model, "out")));
            Assert.Equal(new[] { "B1.xyz" }, Host.Nc1Files(Path.Combine(model, "options")));
        }

        [Fact]
        public void ReadAppliesAParFileAndDefaultsWhatItLacks()
        {
            // Each line sets one field. The last two asserts check fields that no line names,
            // which still get the values shown.
            ParDstv settings = Host.Par("FILENAME abc\nPOPMARK OFF\nSLOT SingleHole\nUNITS imperial\nLENGTH PieceLength\nNOTCH standard1990\nSTMPTEXT %MARK of %MODEL\nMAXDRILLSIZE 40.5\n");

            Assert.Equal("abc", settings.FileNameExtension);
            Assert.False(settings.DoPopMarking);
            Assert.Equal(ParDstv.SlotOptionsRound.SingleHole, settings.RoundSlotOptions);
            // UNITS imperial turns metric output off.
            Assert.False(settings.OutputMetric);
            Assert.Equal(LengthSettings.LengthOutput.PieceLength, settings.LengthOption);
            // standard1990 in lower case still yields Standard1990.
            Assert.Equal(ParDstv.NotchVersion.Standard1990, settings.DstvNotchVersion);
            Assert.Equal("%MARK of %MODEL", settings.StampText);
            Assert.Equal(40.5, settings.MaximumDiameterForDrill);
            Assert.Equal(ParDstv.SlotOptionsSquare.Slot, settings.SquareSlotOptions);
            Assert.True(settings.DoStamp);
        }

        [Fact]
        public void ProcessPieceWritesTheHeaderHolesContoursAndStamps()
        {
            // %MODEL and %MARK in the order id, piece id and stamp text are replaced by the model
            // name and the mark.
            ParDstv settings = Host.Par("ORDERID %MODEL\nPIECEID %MARK\nSTMPTEXT %MODEL %MARK\nSTMPOSX 500\n");
            // ModelName /models/Tower yields Tower wherever %MODEL appears.
            CamDstvPostProcessor plugin = new CamDstvPostProcessor { ModelName = "/models/Tower" };

            // One plain hole, plus a four-point internal profile on the Back face.
            string[] lines = Host.Nc1(Host.Beam + "HOLE Fron 100 50 22\nPROFILE Hole Back\nPOINT 1000 100\nPOINT 1100 100\nPOINT 1100 150\nPOINT 1000 150\n", settings, plugin);

            string[] header = Host.Block(lines, "ST");
            // The ST header has 25 lines. The first twelve start with Tower and B1, then hold the
            // grade, the section name, the length 3000 twice, and 251.40 and 146.10 from the
            // section.
            Assert.Equal(25, header.Length);
            Assert.Equal(new[] { "Tower", "B1", "1", "B1", "S355", "2", "254x146x31", "I", "3000.00", "3000.00", "251.40", "146.10" }, header.Take(12));
            Assert.Equal("v 100.00w 50.00 22.00 0.00", string.Join(" ", Host.Fields(Host.Block(lines, "BO").Single())));
            string[] contour = Host.Block(lines, "IK");
            // Four CAM points give five IK lines, one more than given, and all of them are on face
            // h.
            Assert.Equal(5, contour.Length);
            Assert.All(contour, line => Assert.StartsWith("h", line));
            // The stamp stands at x 500 from STMPOSX, reads Tower B1, and is written on face v
            // with height 8.00.
            Assert.Equal("v 500.00o 30.00 0.000 8.00r Tower B1", string.Join(" ", Host.Fields(Host.Block(lines, "SI").Single())));
        }

        [Fact]
        public void ProcessPieceWritesMarksBendsSlotLinesAndGroups()
        {
            // A 400 by 200 plate carrying a combing hole group, a named extract fitting with a
            // scribe line, a hidden general fitting with a one-point scribe, a weld group, one
            // bend and a two-point slot line.
            string cam = "MARK P2\nSECTION PLT 400x200x12 200 12 12 12 0\nLENGTH 400\nGRADE S275\nQUANTITY 1\n"
                + "HOLE Fron 50 50 22\nHOLE Fron 350 50 22\nHOLEGROUP ConnectCombing 1 2\n"
                + "FITTING Extract Fron 300 100 10 0 name=S1\nSCRIBE Fron LEFTEDGE\nPOINT 280 80\nPOINT 320 80\n"
                + "FITTING General Fron 100 100 10 0 name=$hidden\nSCRIBE Top Center\nPOINT 10 10\nFITTINGGROUP WeldMarking w1 p1 s1 1\n"
                + "BEND 0 180 400 180 90 12\nSLINE Fron\nSLPOINT Fron 10 20 LEFTEDGE Full 0\nSLPOINT Fron 60 20 LEFTEDGE Low 5\n";

            // SCRIBE ON lets the KO block out. With USEFLATS OFF, the scribe points 280 80 and 320
            // 80 come out as given.
            string[] lines = Host.Nc1(cam, Host.Par("SCRIBE ON\nUSEFLATS OFF\nSTMPTEXT %MARK\n"));

            string Joined(string block) => string.Join("|", Host.Block(lines, block).Select(line => string.Join(" ", Host.Fields(line))));
            // Each scribe begins with a three-letter fitting type, then its points, with Fron
            // written as v and Top as o.
            Assert.Equal("EtP|v 280.00 80.00|v 320.00 80.00|Gen|o 10.00 10.00", Joined("KO"));
            // The $hidden fitting gets no stamp. The mark P2 and the fitting name S1 each get one.
            Assert.Equal("v 50.00o 30.00 0.000 8.00r P2|v 300.00f 100.00 0.000 10.00r S1", Joined("SI"));
            Assert.Equal("0.00 180.00 400.00 180.00 90.000 12.00", Joined("KA"));
            // The Full and Low depth flags become f and l, and the second point keeps its depth of
            // 5.
            Assert.Equal("v 10.00e 20.00 0.00 f|v 60.00e 20.00 5.00 l", Joined("SL"));
            // The comment lines after the first carry the combing group and its two holes, the
            // weld group, and the KO of the extract fitting with its stamp.
            Assert.Equal(
                new[] { "** ConnCombForCommentHoleBlock", "** v 50.00e 50.00 22.00 0.00", "** v 350.00e 50.00 22.00 0.00", "** Wel w1 p1 s1", "** KO EtP 2", "** v 300.00f 100.00 0.000 10.00r S1" },
                lines.Where(line => line.StartsWith("** ")).Skip(1).Select(line => string.Join(" ", Host.Fields(line))));
        }

        [Fact]
        public void The1990StandardWritesANotchAloneAndThe1998StandardAfterItsCorner()
        {
            string file1990 = Path.Combine(Host.NewFolder(), "B1.nc1");
            string file1998 = Path.Combine(Host.NewFolder(), "B1.nc1");

            // Each standard writes the same notched beam into its own folder, so each file can be
            // read on its own.
            new CamDstvPostProcessor().ProcessPiece1990Standard(Host.Piece(Host.Beam + NotchedWeb), file1990);
            new CamDstvPostProcessor().ProcessPiece1998Standard(Host.Piece(Host.Beam + NotchedWeb), file1998);

            string[] contour1990 = Host.Block(File.ReadAllLines(file1990), "AK");
            string[] contour1998 = Host.Block(File.ReadAllLines(file1998), "AK");
            // Six outline points give seven AK lines in 1990 and eight in 1998.
            Assert.Equal(7, contour1990.Length);
            Assert.Equal(8, contour1998.Length);
            // The notch is the line whose third field ends with w. In 1998 the line before it
            // shares its x value, which is the added corner.
            int notch = Array.FindIndex(contour1998, line => Host.Fields(line)[2].EndsWith("w"));
            Assert.Equal(Host.Fields(contour1998[notch])[1], Host.Fields(contour1998[notch - 1])[1]);
            // In 1990, exactly one line carries the notch flag.
            Assert.Single(contour1990, line => Host.Fields(line)[2].EndsWith("w"));
        }

        [Fact]
        public void WarningStringGivesTheTextOfACode()
        {
            Assert.Equal("Countersunk hole drilled as a round hole", WarningHandler.WarningString(WarningHandler.WarningCode.CounterSunkAsRound));
        }
    }
}
