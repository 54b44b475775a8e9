/*
 * Checks the output rules of ProcessPiece one at a time. Each test writes a short CAM piece
 * through Host.Nc1 with a par file of a line or two, then compares the BO, IK, AK or ST block it
 * gets. Lines joins each line's fields with spaces, so one expected string states a whole line.
 */
using System.IO;
using System.Linq;
using TALLENEX.CamDstv;
using TALLENEX.DSTV;
using TALLENEX.StruCam;
using Xunit;

namespace CamDstv.Tests
{
    /// <summary>The rules that the NC1 files of ProcessPiece rest on.</summary>
    public class RuleTests
    {
        private static string[] Lines(string[] nc1, string block)
        {
            return Host.Block(nc1, block).Select(line => string.Join(" ", Host.Fields(line))).ToArray();
        }

        /// <summary>
        /// A hole at x 100 with slot=60 is written as follows. Slot gives one slotted hole of
        /// length 60. SingleHole gives one hole at the middle, 130 = 100 + 60/2. TwoHoles gives
        /// holes at 100 and 160. InternalContour gives five IK lines. Ignore gives nothing.
        /// </summary>
        [Theory]
        [InlineData("Slot", "v 100.00w 50.00 22.00 0.00 l 60.00 22.00 0.000", 0)]
        [InlineData("SingleHole", "v 130.00w 50.00 22.00 0.00", 0)]
        [InlineData("TwoHoles", "v 100.00w 50.00 22.00 0.00|v 160.00w 50.00 22.00 0.00", 0)]
        [InlineData("InternalContour", "", 5)]
        [InlineData("Ignore", "", 0)]
        public void ARoundSlotIsWrittenAsItsOptionSays(string option, string holes, int contourPoints)
        {
            string[] nc1 = Host.Nc1(Host.Beam + "HOLE Fron 100 50 22 slot=60 height=22\n", Host.Par("SLOT " + option + "\n"));

            Assert.Equal(holes, string.Join("|", Lines(nc1, "BO")));
            Assert.Equal(contourPoints, Lines(nc1, "IK").Length);
        }

        /// <summary>
        /// With SQSLOTDIAM 10, RoundedCorners moves the start in by 5, to 105 and 45, and shrinks
        /// the 60 by 20 slot to 50 by 10. Slot keeps 100, 50 and 60 by 20.
        /// </summary>
        [Theory]
        [InlineData("Slot", "v 100.00w 50.00 0.00 0.00 l 60.00 20.00 0.000", 0)]
        [InlineData("RoundedCorners", "v 105.00w 45.00 0.00 0.00 l 50.00 10.00 0.000", 0)]
        [InlineData("InternalContour", "", 5)]
        [InlineData("Ignore", "", 0)]
        public void ASquareSlotIsWrittenAsItsOptionSays(string option, string holes, int contourPoints)
        {
            string[] nc1 = Host.Nc1(Host.Beam + "HOLE Fron 100 50 20 tool=SquareSlot slot=60\n", Host.Par("SQUARESLOT " + option + "\nSQSLOTDIAM 10\n"));

            Assert.Equal(holes, string.Join("|", Lines(nc1, "BO")));
            Assert.Equal(contourPoints, Lines(nc1, "IK").Length);
        }

        /// <summary>
        /// An 80 mm hole over MAXDRILLSIZE 60 leaves BO empty. A square hole takes five IK lines
        /// when SQUARE is ON. Every other case takes three.
        /// </summary>
        [Theory]
        [InlineData("Round", "SQUARE ON", 3)]
        [InlineData("Square", "SQUARE ON", 5)]
        [InlineData("Square", "SQUARE OFF", 3)]
        [InlineData("CounterSinking", "CSINK OFF", 3)]
        public void AHolePastTheLargestDrillBecomesAnInnerContour(string tool, string setting, int contourPoints)
        {
            string[] nc1 = Host.Nc1(Host.Beam + "HOLE Fron 500 100 80 tool=" + tool + "\n", Host.Par("MAXDRILLSIZE 60\n" + setting + "\n"));

            Assert.Empty(Lines(nc1, "BO"));
            Assert.Equal(contourPoints, Lines(nc1, "IK").Length);
            // Fron maps to face v for the contour as it does for holes.
            Assert.All(Lines(nc1, "IK"), line => Assert.StartsWith("v", line));
        }

        /// <summary>
        /// With CSINK ON, the row 20 22 40 12 90 gives a line with s, 40, 12 and 90 ahead of the
        /// plain 22 mm hole. The row 22 22 22 12 0 gives one line with 12.00 and no s. An empty
        /// table drops the hole. CSINK OFF writes the plain hole.
        /// </summary>
        [Theory]
        [InlineData("CSINK ON", "20 22 40 12 90", "v 100.00w 50.00 40.00s 12.00 90.000|v 100.00w 50.00 22.00 0.00")]
        [InlineData("CSINK ON", "22 22 22 12 0", "v 100.00w 50.00 22.00 12.00")]
        [InlineData("CSINK ON", "", "")]
        [InlineData("CSINK OFF", "20 22 40 12 90", "v 100.00w 50.00 22.00 0.00")]
        public void ACountersinkFollowsTheGeometryTable(string setting, string geometry, string holes)
        {
            string table = Path.Combine(Host.NewFolder(), "countersunkholes.dat");
            File.WriteAllText(table, geometry + "\n");
            CamDstvPostProcessor plugin = new CamDstvPostProcessor { CounterSunkGeometryHandle = new CounterSunkGeometry() };
            // Load succeeds even for a blank table, so the empty case still reaches ProcessPiece.
            Assert.True(plugin.CounterSunkGeometryHandle.Load(table));

            string[] nc1 = Host.Nc1(Host.Beam + "HOLE Fron 100 50 22 tool=CounterSinking\n", Host.Par(setting + "\n"), plugin);

            Assert.Equal(holes, string.Join("|", Lines(nc1, "BO")));
        }

        [Theory]
        [InlineData("", "v 200.00w 40.00 0.00m 0.00")]
        [InlineData("DRILLPOPMARK I v h\nPOPMARKDRILLSIZE 6\n", "h 200.00w 40.00 6.00 0.00")]
        public void APopMarkIsDrilledWhereTheParFileSays(string setting, string holes)
        {
            string[] nc1 = Host.Nc1(Host.Beam + "HOLE Fron 200 40 12 tool=Marking\n", Host.Par(setting));

            Assert.Equal(holes, string.Join("|", Lines(nc1, "BO")));
        }

        /// <summary>
        /// TapDrill with code R matches RIGHTTHREADEDHOLECODE R and gets g, while LeftHandThread
        /// gets h. With THREADEDHOLES OFF, neither hole is written at all.
        /// </summary>
        [Theory]
        [InlineData("THREADEDHOLES ON", "v 100.00w 50.00 16.00g 0.00|v 200.00w 50.00 16.00h 0.00")]
        [InlineData("THREADEDHOLES OFF", "")]
        public void ThreadedHolesAreWrittenOnlyWhereSwitchedOn(string setting, string holes)
        {
            string cam = Host.Beam + "HOLE Fron 100 50 16 tool=TapDrill code=R\nHOLE Fron 200 50 16 tool=LeftHandThread\n";

            string[] nc1 = Host.Nc1(cam, Host.Par(setting + "\nRIGHTTHREADEDHOLECODE R\n"));

            Assert.Equal(holes, string.Join("|", Lines(nc1, "BO")));
        }

        /// <summary>
        /// A full 3000 by 251.4 rectangle gets no AK block unless AKOUTPUT is ON, which writes five
        /// lines. The notched outline gets eight lines even with AKOUTPUT OFF.
        /// </summary>
        [Theory]
        [InlineData("POINT 0 0\nPOINT 3000 0\nPOINT 3000 251.4\nPOINT 0 251.4\n", "OFF", 0)]
        [InlineData("POINT 0 0\nPOINT 3000 0\nPOINT 3000 251.4\nPOINT 0 251.4\n", "ON", 5)]
        [InlineData("POINT 0 0\nPOINT 3000 0\nPOINT 3000 200\nPOINT 2900 200\nPOINT 2900 251.4\nPOINT 0 251.4\n", "OFF", 8)]
        public void TheOuterContourIsWrittenWhereThePieceNeedsItOrAkOutputIsOn(string points, string akOutput, int contourPoints)
        {
            string[] nc1 = Host.Nc1(Host.Beam + "PROFILE OuterProfile Back\n" + points, Host.Par("AKOUTPUT " + akOutput + "\n"));

            Assert.Equal(contourPoints, Lines(nc1, "AK").Length);
        }

        /// <summary>
        /// As a column, the Fron hole measures from Center and gets m, and the Top hole from
        /// LEFTEDGE and gets e. As a beam, the same holes get w and f.
        /// </summary>
        [Theory]
        [InlineData("ATTRIBUTE COLUMN\n", "v 100.00m 50.00 22.00 0.00|o 200.00e 30.00 22.00 0.00")]
        [InlineData("ATTRIBUTE BEAM\n", "v 100.00w 50.00 22.00 0.00|o 200.00f 30.00 22.00 0.00")]
        public void AColumnsHolesTakeTheColumnReferences(string attribute, string holes)
        {
            string cam = Host.Beam + attribute + "HOLE Fron 100 50 22\nHOLE Top 200 30 22\n";

            string[] nc1 = Host.Nc1(cam, Host.Par("UACOL 0\nCOLUMNHOLEREF Center LEFTEDGE\n"));

            Assert.Equal(holes, string.Join("|", Lines(nc1, "BO")));
        }

        [Theory]
        [InlineData("SECTION UB 254x146x31 251.4 146.1 8.6 6.0 7.6", "ROTATEPART I H", "h 2900.00w 50.00 22.00 0.00")]
        [InlineData("SECTION UB 254x146x31 251.4 146.1 8.6 6.0 7.6", "ROTATEPART I V", "v 2900.00w 201.40 22.00 0.00")]
        [InlineData("SECTION UB 254x146x31 251.4 146.1 8.6 6.0 7.6", "FIXEDSTAMP I o\nCAMSTAMP ON", "h 2900.00w 50.00 22.00 0.00")]
        [InlineData("SECTION PFC 152x89x24 152.4 88.9 12.7 7.1 13.7", "", "h 100.00e 102.40 22.00 0.00")]
        public void APieceIsTurnedAsItsShapeAndTheParFileSay(string section, string setting, string hole)
        {
            string cam = "MARK B1\n" + section + "\nLENGTH 3000\nGRADE S355\nQUANTITY 1\nHOLE Fron 100 50 22\n";

            string[] nc1 = Host.Nc1(cam, Host.Par(setting + "\n"));

            Assert.Equal(hole, Lines(nc1, "BO").Single());
        }

        [Fact]
        public void ATeesFacesAreTurnedToTheDstvFaces()
        {
            string cam = "MARK T1\nSECTION TEE 127x76x13 76.2 127 7.6 12.4 7.6\nLENGTH 2000\nGRADE S275\nQUANTITY 1\n"
                + "HOLE Fron 100 20 14\nHOLE Top 200 30 14\nHOLE Bott 300 40 14\nHOLE Back 400 10 14\n";

            string[] nc1 = Host.Nc1(cam, Host.Par(string.Empty));

            // Fron becomes o at 56.20 = 76.2 - 20, and Back becomes u at 66.20 = 76.2 - 10. Top
            // becomes h and Bott becomes v, with y unchanged.
            Assert.Equal(new[] { "o 100.00w 56.20 14.00 0.00", "h 200.00w 30.00 14.00 0.00", "v 300.00w 40.00 14.00 0.00", "u 400.00w 66.20 14.00 0.00" }, Lines(nc1, "BO"));
            // The header swaps each pair of section sizes from the CAM line: 76.2 and 127 become
            // 127.00 and 76.20.
            Assert.Equal(new[] { "127.00", "76.20", "12.40", "7.60" }, Host.Block(nc1, "ST").Skip(10).Take(4));
        }

        /// <summary>
        /// With flat 100 10, the 400 by 10 plate reads length 400 and width 100, and the hole at
        /// 20, 50 moves to 350 = 400 - 50, 20. With flat 200 10, it reads length 100 and width 400,
        /// and the hole is unchanged.
        /// </summary>
        [Theory]
        [InlineData("100 10", "400.00", "100.00", "v 350.00e 20.00 18.00 0.00")]
        [InlineData("200 10", "100.00", "400.00", "v 20.00e 50.00 18.00 0.00")]
        public void APlateIsTurnedToTheStandardFlatItIsCutFrom(string flat, string length, string width, string hole)
        {
            string folder = Host.Model("flats.dat", flat + "\n");
            // The flats table must read successfully before ProcessPiece can turn the plate to it.
            CamDstvPostProcessor plugin = new CamDstvPostProcessor { StandardFlatsHandle = new StandardFlats(folder) };
            Assert.True(plugin.StandardFlatsHandle.Read());
            string cam = "MARK P1\nSECTION PLT 400x10 400 10 0 10 0\nLENGTH 100\nGRADE S275\nQUANTITY 1\nHOLE Fron 20 50 18\n";

            string[] nc1 = Host.Nc1(cam, Host.Par(string.Empty), plugin);

            Assert.Equal(new[] { length, length, width }, Host.Block(nc1, "ST").Skip(8).Take(3));
            Assert.Equal(hole, Lines(nc1, "BO").Single());
        }
    }
}
