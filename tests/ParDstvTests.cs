/*
 * Feeds single par lines through Host.Par and checks how ParDstv.Read holds numbers to their
 * ranges, rejects file names with a slash, and filters list entries.
 */
using System.Linq;
using TALLENEX.CamDstv;
using TALLENEX.DSTV;
using TALLENEX.StruCam;
using Xunit;

namespace CamDstv.Tests
{
    /// <summary>The bounds and entry lists of a par file, as ParDstv.Read takes them.</summary>
    public class ParDstvTests
    {
        /// <summary>
        /// ANGRND is held to 0 through 3, and STMPHEIGHT raises 2 to 4. UACOL answers 50 with -1
        /// rather than a bound. A FILENAME or SPARFILE containing a slash falls back to nc1 or
        /// Scribe.par.
        /// </summary>
        [Theory]
        [InlineData("ANGRND 7", "3")]
        [InlineData("ANGRND -2", "0")]
        [InlineData("STMPHEIGHT 2", "4")]
        [InlineData("UACOL 50", "-1")]
        [InlineData("UACOL 3", "3")]
        [InlineData("SQSLOTDIAM -5", "0")]
        [InlineData("FILENAME a/b", "nc1")]
        [InlineData("SPARFILE a/b", "Scribe.par")]
        public void AValuePastItsBoundsIsHeldAtTheBound(string line, string expected)
        {
            // Only the one line is given, so every other field keeps its default.
            ParDstv settings = Host.Par(line + "\n");

            // The first word picks the field to read, and the default arm covers SPARFILE.
            string value = line.Split(' ')[0] switch
            {
                "ANGRND" => settings.AngleRounding.ToString(),
                "STMPHEIGHT" => settings.StampHeight.ToString(),
                "UACOL" => settings.UserAttributeColumn.ToString(),
                "SQSLOTDIAM" => settings.SquareSlotRoundingDiameter.ToString(),
                "FILENAME" => settings.FileNameExtension,
                _ => settings.ScribingParFileName,
            };
            Assert.Equal(expected, value);
        }

        [Fact]
        public void EntryListsKeepTheirValidEntriesOnly()
        {
            // Each kind of entry mixes kept and dropped lines, so the asserts show which lines
            // Read discards.
            ParDstv settings = Host.Par(
                "ROTATEPART I H\nROTATEPART M V\nROTATEPART L H\nROTATEPART U X\n"
                + "FIXEDSTAMP I o\nFIXEDSTAMP U v\n"
                + "DRILLPOPMARK I v h\nDRILLPOPMARK L o u\nDRILLPOPMARK I v o\nDRILLPOPMARK B v h\n"
                + "INFO 1 %MARK\nINFO 4 late\nINFO 2\n"
                + "COLUMNHOLEREF Center LEFTEDGE\n"
                + "HOLEREFERENCE H_WebSide Center LEFTEDGE\nHOLEREFERENCE L LEFTEDGE LEFTEDGE\nHOLEREFERENCE I Nowhere LEFTEDGE\n");

            Transformations transformations = settings.ShapeTransformations;
            Assert.Equal(new[] { DstvUtility.Shape.H_Side }, transformations.HorizontalTransformations.Keys);
            // M V is kept, as O_WebBottom.
            Assert.Equal(new[] { DstvUtility.Shape.O_WebBottom }, transformations.VerticalTransformations.Keys);
            Assert.Equal(Face.Top, transformations.FixedStampTransformations.Single(stamp => stamp.Key == DstvUtility.Shape.H_Side).Value);
            Assert.Single(transformations.FixedStampTransformations);
            Assert.Equal(
                new[] { (DstvUtility.Shape.H_Side, Face.Fron, Face.Back), (DstvUtility.Shape.H_WebSide, Face.Top, Face.Bott) },
                settings.DrillInsteadOfPopMark.Select(drill => (drill.DstvCode, drill.PopMarkFace, drill.DrillFace)));
            // The list has four slots. INFO 1 fills slot 1, INFO 2 without text stays empty, and
            // INFO 4 lies past the end and is dropped.
            Assert.Equal(new[] { string.Empty, "%MARK", string.Empty, string.Empty }, settings.InformationList);
            Assert.Equal((DimensionReference.Center, DimensionReference.LEFTEDGE), (settings.ColumnHoleReference.WebReference, settings.ColumnHoleReference.FlangeReference));
            // The later L line does not replace the H_WebSide entry, which keeps Center from the
            // first line.
            DimesionalReferenceRecord angle = settings.HoleDimensionReferences[DstvUtility.Shape.H_WebSide];
            Assert.Equal((DimensionReference.Center, DimensionReference.LEFTEDGE), (angle.WebReference, angle.FlangeReference));
            Assert.Equal(DimensionReference.LEFTWEBFACE, settings.HoleDimensionReferences[DstvUtility.Shape.H_Side].WebReference);
        }
    }
}
