/*
 * Pairs a mark string with an ErrorHandler.ErrorCode; as a struct, each copy holds its own values.
 */
using TALLENEX.DSTV;
using static TALLENEX.DSTV.ErrorHandler;
using static TALLENEX.DSTV.DstvUtility;
using TALLENEX.StruCam;
namespace TALLENEX.CamDstv
{
    public struct ErrorsStruct
    {
        public string Mark { get; set; }

        public ErrorHandler.ErrorCode ErrorCode { get; set; }
    }
}
