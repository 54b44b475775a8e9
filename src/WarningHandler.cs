/*
 * Turns a warning code into display text by looking up its enum name in the WarningStrings
 * resources. WarningsStruct pairs a mark with a code.
 */
using System;

namespace TALLENEX.CamDstv
{
    public struct WarningsStruct
    {
        public string Mark { get; set; }
        public WarningHandler.WarningCode WarningCode { get; set; }
    }

    public class WarningHandler
    {
        public enum WarningCode { CounterSunkAsRound, SquareAsRound };

        public static string WarningString(WarningCode warningCode)
        {
            string warningString = string.Empty;
            // A missing resource entry leaves warningString null, so null is returned; if
            // GetString itself throws, the empty string is returned.
            try
            {
                warningString = global::CamDstv.WarningStrings.ResourceManager.GetString(warningCode.ToString());
                if (warningString == null)
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
            }


            return warningString;
       }
    }
}
