/*
 * Presents one fiber's combined inspection result as a fiber image entry. The images,
 * magnification and pass/fail are read from the wrapped result on each access rather than copied.
 * The fiber ID starts as the result's fiber name. It can then be changed, directly or through
 * Label, which is the same value, without touching the result.
 */
using System;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Measurement;

namespace EVTARA.FIT.FiberChek.Inspection
{

    /// <summary>
    /// One fiber of a connector as inspected: its low and high magnification images and the inspection's pass/fail result
    /// </summary>
	public class FiberInspection : IFiberInspection
    {

        #region Constructors

		public FiberInspection(CombinedInspectionResult inspection)
        {
            this.Inspection = inspection;
            this.FiberID = inspection.FiberName;
        }

        #endregion

        #region IFiberInspection

        public CombinedInspectionResult Inspection
        {
            get;
            private set;
        }

		public FCProImage HighMagScratchImage
        {
            get { return Inspection.HighMagScratchView; }
        }

        #endregion

        #region IFiberImage

        public string Label
        {
            get
            {
                return FiberID;
            }
            set
            {
                FiberID = value;
            }
        }

        public string FiberID
        {
            get;
            set;
        }

		/// <summary>
		/// There is never an image of unknown magnification here.
		/// </summary>
		public FCProImage UnknownImage
        {
            get { return null; }
        }

		public FCProImage LowMagImage
        {
            // A result that lacks this magnification gives no image.
            get { return Inspection.LowMagResult != null ? Inspection.LowMagResult.Image : null; }
        }

		public FCProImage HighMagImage
        {
            get { return Inspection.HighMagResult != null ? Inspection.HighMagResult.Image : null; }
        }

        public FiberImageMag MagType
        {
            // ORs Low when there is a low magnification image and High when there is a high one,
            // using Unknown in place of each one that is missing.
            get { return (LowMagImage != null ? FiberImageMag.Low : FiberImageMag.Unknown) | (HighMagImage != null ? FiberImageMag.High : FiberImageMag.Unknown); }
        }

        /// <summary>
        /// Passed all zones of the inspection; null when the inspection gave no evaluation
        /// </summary>
        public Boolean? PassFailResult
        {
            get { return Inspection.CombinedEvaluation != null ? Inspection.CombinedEvaluation.PassesAll : (bool?)null; }
        }

        #endregion
    }
}
