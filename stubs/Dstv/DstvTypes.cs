// Stand-in for the maker's TALLENEX.DSTV library: the data of one NC1 file, block by block.
using System.Collections.Generic;
using TALLENEX.StruCam;

namespace TALLENEX.DSTV
{
    /// <summary>The ST block, its fields in the DSTV order.</summary>
    public class DstvHeader
    {
        public string OrderIdentification { get; set; } = string.Empty;
        public string DrawingIdentification { get; set; } = string.Empty;
        public string PhaseIdentification { get; set; } = string.Empty;
        public string PieceIdentification { get; set; } = string.Empty;
        public string SteelQuality { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public string ProfileName { get; set; } = string.Empty;
        public DstvUtility.Shape Shape { get; set; }
        public double Length { get; set; }
        public double SawLength { get; set; }
        public double ProfileHeight { get; set; }
        public double FlangeWidth { get; set; }
        public double FlangeThickness { get; set; }
        public double WebThickness { get; set; }
        public double RootRadius { get; set; }
        public double WeightPerMetre { get; set; }
        public double PaintingSurface { get; set; }
        public double WebStartMitre { get; set; }
        public double WebEndMitre { get; set; }
        public double FlangeStartMitre { get; set; }
        public double FlangeEndMitre { get; set; }
        public string[] TextInformation { get; } = { string.Empty, string.Empty, string.Empty, string.Empty };
    }

    /// <summary>A BO line: a hole, slot, countersink, thread or pop mark.</summary>
    public class DstvHole
    {
        public enum HoleType { Drill, BlindDrill, PopMark, Countersunk, RightHandThread, LeftHandThread }

        public double X { get; set; }
        public double Y { get; set; }
        public double Diameter { get; set; }
        public double Depth { get; set; }
        public HoleType TypeOfHole { get; set; }
        public Face Face { get; set; }
        public bool IsASlot { get; set; }
        public double SlotWidth { get; set; }
        public double SlotHeight { get; set; }
        public double Angle { get; set; }
        public double CounterSunkAngle { get; set; }
        public DimensionReference DimensionReference { get; set; }
    }

    /// <summary>An AK (outer) or IK (inner) block.</summary>
    public class DstvContour
    {
        public enum ContourType { OuterKOI, InternalKOI }

        public ContourType TypeOfContour { get; set; }
        public Face Face { get; set; }
        public List<DstvContourPoint> ContourPoints { get; } = new List<DstvContourPoint>();
    }

    public class DstvContourPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Radius { get; set; }
        public Face Face { get; set; }
        public DimensionReference DimensionReference { get; set; }
        public DstvUtility.NotchType Notch { get; set; }
        public double WeldPrepAngle1 { get; set; }
        public double WeldPrepHeight1 { get; set; }
        public double WeldPrepAngle2 { get; set; }
        public double WeldPrepHeight2 { get; set; }
    }

    /// <summary>An SI line: a stamped text.</summary>
    public class DstvStamp
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Face Face { get; set; }
        public double TextHeight { get; set; }
        public double TextAngle { get; set; }
        public string Text { get; set; } = string.Empty;
        public DimensionReference DimensionReference { get; set; }
    }

    /// <summary>A KA line: a bend.</summary>
    public class DstvBend
    {
        public double XBendAxisStart { get; set; }
        public double YBendAxisStart { get; set; }
        public double XBendAxisEnd { get; set; }
        public double YBendAxisEnd { get; set; }
        public double BendAngle { get; set; }
        public double BendRadius { get; set; }
    }

    /// <summary>A slot line: a cut along points, each at full or low power.</summary>
    public class DstvSLPolyLine
    {
        public Face Face { get; set; }
        public List<DstvSLPoint> CutPoint { get; } = new List<DstvSLPoint>();
    }

    public class DstvSLPoint
    {
        public Face Face { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public DimensionReference DimensionReference { get; set; }
        public DstvUtility.SLPowerCode Power { get; set; }
        public double Radius { get; set; }
    }

    /// <summary>A KO block: a scribed mark, extracted from a part (EtP) or general (Gen).</summary>
    public class DstvScribeContour
    {
        public enum MarkType { EtP, Gen }

        public DstvScribeContour(MarkType markType)
        {
            TypeOfMark = markType;
        }

        public MarkType TypeOfMark { get; }
        public Face Face { get; set; }
        public List<DstvScribePoint> MarkPoint { get; set; } = new List<DstvScribePoint>();
    }

    public class DstvScribePoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>A comment block: the items of one hole group, weld marking or layout marking.</summary>
    public class DstvCommentBlock
    {
        public enum BlockType { Unassigned, GroupForCommentHoleBlock, ConnCombForCommentHoleBlock, Wel, Lay }

        public BlockType TypeOfBlock { get; set; }
        public List<object> ItemsInBlock { get; } = new List<object>();
        public object BlockData { get; set; }
    }

    public class DstvCommentWeldMarkingData
    {
        public DstvCommentWeldMarkingData(string weld, string primary, string secondary)
        {
            WeldGuid = weld;
            PrimaryGuid = primary;
            SecondaryGuid = secondary;
        }

        public string WeldGuid { get; }
        public string PrimaryGuid { get; }
        public string SecondaryGuid { get; }
    }

    public class DstvCommentLayoutMarkingData
    {
        public DstvCommentLayoutMarkingData(string primary, string secondary)
        {
            PrimaryGuid = primary;
            SecondaryGuid = secondary;
        }

        public string PrimaryGuid { get; }
        public string SecondaryGuid { get; }
    }

    /// <summary>All the blocks of one NC1 file; Write (DstvWriter.cs) puts them in the file.</summary>
    public partial class DstvData
    {
        public DstvHeader Header { get; } = new DstvHeader();
        public List<DstvHole> Holes { get; } = new List<DstvHole>();
        public List<DstvContour> ExternalContours { get; } = new List<DstvContour>();
        public List<DstvContour> InternalContours { get; } = new List<DstvContour>();
        public List<DstvStamp> StampLists { get; } = new List<DstvStamp>();
        public List<DstvScribeContour> MarkContours { get; } = new List<DstvScribeContour>();
        public List<DstvBend> BendLines { get; } = new List<DstvBend>();
        public List<DstvSLPolyLine> SlotLines { get; } = new List<DstvSLPolyLine>();
        public List<DstvCommentBlock> CommentBlocks { get; } = new List<DstvCommentBlock>();
        public List<string> HeaderComments { get; } = new List<string>();
    }
}
