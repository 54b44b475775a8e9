// Stand-in for the host's TALLENEX.StruCam library: the enums that a piece and its settings use.
namespace TALLENEX.StruCam
{
    /// <summary>
    /// Face of a piece. The second names are the DSTV letters' names (v Left, h Bottom, o Top, u Right)
    /// and stand for the same faces: v web front, h web back, o top flange, u bottom flange.
    /// </summary>
    public enum Face
    {
        Unassigned = 0,
        NONE = Unassigned,
        Fron = 1,
        Left = Fron,
        Back = 2,
        Bottom = Back,
        Top = 3,
        Bott = 4,
        Right = Bott,
    }

    /// <summary>Where a dimension of a hole, contour or mark is measured from.</summary>
    public enum DimensionReference
    {
        Center,
        LEFTEDGE,
        LEFTWEBFACE,
        LEFTFLANGEFACE,
        XOriginYOrigin,
        EndXOriginYOrigin,
    }

    /// <summary>The tool that makes a hole.</summary>
    public enum ToolType
    {
        Round,
        AngleProbe,
        CounterSinking,
        Square,
        SquareSlot,
        Marking,
        RightHandThread,
        LeftHandThread,
        TapDrill,
        Stamp,
    }

    public static class LengthSettings
    {
        /// <summary>What the length line of a DSTV header holds: the saw length, or the piece's length.</summary>
        public enum LengthOutput
        {
            DateTimeWithNo30,
            PieceLength,
        }
    }
}
