using TALLENEX.StruCam;
using static TALLENEX.DSTV.DstvUtility;

namespace TALLENEX.CamDstv
{
    /// <summary>
    /// class to hold the information about the drill in web and flange for a pop mark
    /// </summary>
    public class DrillPopMark
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="code">DSTV shape code for the pop mark</param>
        /// <param name="popFace">face where text is preped</param>
        /// <param name="faceToDrill">face to drill based on relevant part</param>
        public DrillPopMark(Shape code, Face popFace, Face faceToDrill)
        {
            // ParDstv only builds these from a DRILLPOPMARK entry, with two different faces that
            // are either both web faces (Left, Bottom) or both flange faces (Top, Right).
            DstvCode = code;
            PopMarkFace = popFace;
            DrillFace = faceToDrill;
        }

        /// <summary>
        /// DSTV shape code of the pop mark
        /// </summary>
        public Shape DstvCode { get; set; }

        /// <summary>
        /// face where text has been preped
        /// </summary>
        public Face PopMarkFace { get; set; }

        /// <summary>
        /// face that will be drilled
        /// </summary>
        public Face DrillFace { get; set; }
    }
}
