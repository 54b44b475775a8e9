// Stand-in for the maker's TALLENEX.DSTV library: DSTV profile codes, notch and power codes, and error texts.
using System.Collections.Generic;
using TALLENEX.StruCam;

namespace TALLENEX.DSTV
{
    public static class DstvUtility
    {
        /// <summary>
        /// One value for each DSTV profile code (I, L, U, B, RU, RO, M, C, T, SO, in that order);
        /// the other names stand for the same codes. TaperedChannel is a U of its own.
        /// </summary>
        public enum Shape
        {
            H_Side, UniversalBeam = H_Side, Parallel = H_Side,
            H_WebSide, Angle = H_WebSide,
            H_RightSide, Channel = H_RightSide, Chamfer = H_RightSide,
            H_Rt_FlangeSide, Sheet = H_Rt_FlangeSide, Taper = H_Rt_FlangeSide,
            O_WebTop,
            O_Rt_FlangeTop, Point = O_Rt_FlangeTop,
            O_WebBottom, Arc = O_WebBottom,
            O_RightBottom, Channel3d = O_RightBottom,
            V_Lft_flanceSide, Tee = V_Lft_flanceSide,
            V_WebSide,
            TaperedChannel,
        }

        public enum NotchType { PointLocation, LWeldNotch, TangentNotch }

        public enum SLPowerCode { Full, Low }

        private static readonly Dictionary<string, Shape> SectionShapes = new Dictionary<string, Shape>
        {
            { "UB", Shape.UniversalBeam }, { "ASB", Shape.UniversalBeam }, { "RSA", Shape.Angle },
            { "PFC", Shape.Channel }, { "RSC", Shape.TaperedChannel }, { "PLT", Shape.Sheet },
            { "FLT", Shape.Sheet }, { "FLAT", Shape.Sheet }, { "ROD", Shape.O_WebTop },
            { "CHS", Shape.Point }, { "SHS", Shape.Arc }, { "RHS", Shape.Arc }, { "TEE", Shape.Tee },
        };

        private static readonly Dictionary<string, Shape> ProfileCodes = new Dictionary<string, Shape>
        {
            { "I", Shape.H_Side }, { "L", Shape.H_WebSide }, { "U", Shape.H_RightSide }, { "B", Shape.H_Rt_FlangeSide },
            { "RU", Shape.O_WebTop }, { "RO", Shape.O_Rt_FlangeTop }, { "M", Shape.O_WebBottom },
            { "C", Shape.O_RightBottom }, { "T", Shape.V_Lft_flanceSide }, { "SO", Shape.V_WebSide },
        };

        /// <summary>The DSTV profile code of a shape (I, L, U, …).</summary>
        public static string ProfileCode(Shape shape)
        {
            if (shape == Shape.TaperedChannel)
            {
                return "U";
            }

            foreach (KeyValuePair<string, Shape> code in ProfileCodes)
            {
                if (code.Value == shape)
                {
                    return code.Key;
                }
            }

            return string.Empty;
        }

        public static bool ConvertShapeToDstvShape(string sectionShape, out Shape shape)
        {
            return SectionShapes.TryGetValue((sectionShape ?? string.Empty).ToUpperInvariant(), out shape);
        }

        /// <summary>Takes a DSTV profile code (I, L, …) or a section shape (UB, RSA, …).</summary>
        public static bool ConvertProfileCode(string code, out Shape shape)
        {
            return ProfileCodes.TryGetValue((code ?? string.Empty).ToUpperInvariant(), out shape) || ConvertShapeToDstvShape(code, out shape);
        }

        /// <summary>The face a stamp goes on: the top of hollow and round sections, the web front of the others.</summary>
        public static bool GetDefaultStampFace(string sectionShape, out Face face)
        {
            face = Face.Unassigned;
            if (!ConvertShapeToDstvShape(sectionShape, out Shape shape))
            {
                return false;
            }

            face = shape == Shape.O_WebTop || shape == Shape.Point || shape == Shape.Arc ? Face.Top : Face.Fron;
            return true;
        }
    }

    public static class ErrorHandler
    {
        public enum ErrorCode { InvalidShape, CannotOpenCamFile, ErrorProcessingMark }

        public static string ErrorString(ErrorCode code)
        {
            switch (code)
            {
                case ErrorCode.InvalidShape:
                    return "Section shape has no DSTV profile code";
                case ErrorCode.CannotOpenCamFile:
                    return "Cannot open the CAM file";
                case ErrorCode.ErrorProcessingMark:
                    return "Error processing the mark";
                default:
                    return code.ToString();
            }
        }
    }
}
