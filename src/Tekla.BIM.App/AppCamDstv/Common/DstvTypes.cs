using TALLENEX.DSTV;
using TALLENEX.DSTV.ErrorHandler;
using TALLENEX.DSTV.DstvUtility;
using TALLENEX.StruCam;
namespace TALLENEX.CamDstv
{
    public struct ErrorsStruct
    {
        public string Mark { get; set; }

        public ErrorHandler.ErrorCode ErrorCode { get; set; }
    }
}
