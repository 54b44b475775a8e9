using TALLENEX.StruCam;

namespace TALLENEX.CamDstv
{
    /// <summary>
    /// Holds the dimension reference of a beam for the web and flanges
    /// </summary>
    public class DimesionalReferenceRecord
    {
        /// <summary>
        /// These are backing fields only; both constructors assign them through the properties.
        /// </summary>
        private DimensionReference mWebReference;
        private DimensionReference mFlangeReference;

        /// <summary>
        /// default constructor
        /// </summary>
        public DimesionalReferenceRecord()
        {
            // Both references start at Center, so a record built without arguments measures web
            // and flange from the center.
            WebReference = DimensionReference.Center;
            FlangeReference = DimensionReference.Center;
        }

        /// <summary>
        /// constructor
        /// that lets through 
        ///     the web and flange reference as parameters
        /// </summary>
        /// <param name="web">web reference</param>
        /// <param name="flange"> flange reference</param>
        public DimesionalReferenceRecord(DimensionReference web, DimensionReference flange)
        {
            // The values are stored as given; neither the constructor nor the property setters
            // check or restrict them.
            WebReference = web;
            FlangeReference = flange;
        }

        #region properties

        /// <summary>
        /// the dimension reference of the beam in the web
        /// </summary>
        public DimensionReference WebReference
        {
            get { return mWebReference; }
            set { mWebReference = value; }
        }

        /// <summary>
        /// the dimension reference of the beam in the flange
        /// </summary>
        public DimensionReference FlangeReference
        {
            get { return mFlangeReference; }
            set { mFlangeReference = value; }
        }

        #endregion
    }
}
