/*
 * Groups per-shape settings for DSTV transformations: three dictionaries map a DSTV shape to a
 * Rotation, and a fourth maps a shape to a Face. A static check limits which shapes count as
 * transformable.
 */
using System.Collections.Generic;
using TALLENEX.StruCam;

namespace TALLENEX.CamDstv
{
	public class Transformations
	{
		public enum Rotation
		{
			Horizontal,
			Vertical,
			Roll
		}

		/// <summary>
		/// All four dictionaries start empty, so callers can add entries right away, though the
		/// public setters may replace them later.
		/// </summary>
		public Transformations()
		{
			HorizontalTransformations = new Dictionary<DSTV.DstvUtility.Shape, Rotation>();
			VerticalTransformations = new Dictionary<DSTV.DstvUtility.Shape, Rotation>();
			RollTransformations = new Dictionary<DSTV.DstvUtility.Shape, Rotation>();
			FixedStampTransformations = new Dictionary<DSTV.DstvUtility.Shape, Face>();
		}

		public Dictionary<DSTV.DstvUtility.Shape, Rotation> HorizontalTransformations { get; set; }
		public Dictionary<DSTV.DstvUtility.Shape, Rotation> VerticalTransformations { get; set; }
		public Dictionary<DSTV.DstvUtility.Shape, Rotation> RollTransformations { get; set; }
		public Dictionary<DSTV.DstvUtility.Shape, Face> FixedStampTransformations { get; set; }

		/// <summary>
		/// True only for Parallel, Chamfer, Taper, Point and Arc; every other shape gives false.
		/// </summary>
		public static bool IsAValidShapeForTransformation(DSTV.DstvUtility.Shape shape)
		{
			bool isValid = false;

			//parallel
			if (shape == DSTV.DstvUtility.Shape.Parallel ||
			//chamfer/bevel
			    shape == DSTV.DstvUtility.Shape.Chamfer ||
			    shape == DSTV.DstvUtility.Shape.Taper ||
			    shape == DSTV.DstvUtility.Shape.Point ||
			    shape == DSTV.DstvUtility.Shape.Arc)
			{
				isValid = true;
			}
			return isValid;
		}
	}
}
