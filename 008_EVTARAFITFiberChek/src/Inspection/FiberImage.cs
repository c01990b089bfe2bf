using System;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Measurement;

namespace EVTARA.FIT.FiberChek.Inspection
{

    /// <summary>
    /// This class contains one or more images and provides the needed metadata to correctly measure the connector under test
    /// </summary>
	public class FiberImage : IFiberImage, IEndfaceMeasurement, IFiberMeasurement
    {


        #region Constructors

		public FiberImage(FCProImage singleImage)
        {
            // Check to see if the image has metadata
            if(singleImage.Metadata != null)
            {
                // If the metadata mag is 0 then this is a low mag image
                if(singleImage.Metadata.Magnification == 0)
                {
                    this.LowMagImage = singleImage;
                    MagType = FiberImageMag.Low;
                }
                else // Otherwise this is a high mag image
                {
                    this.HighMagImage = singleImage;
                    MagType = FiberImageMag.High;
                }
            }
            else
            {
                // If there is no metadata, the image type is unknown
                this.UnknownImage = singleImage;
                MagType = FiberImageMag.Unknown;
            }
        }

        #endregion

        #region IFiberImage

        /// <summary>
        /// Label for the fiber image
        /// </summary>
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
        /// The acquired image object from the SST library. This will be set if the image captured is an Unknown magnification image
        /// </summary>
		public FCProImage UnknownImage
        {
            get;
            private set;
        }
        
        /// <summary>
        /// The acquired image as an object from the SST library. This will be set if the image was captured using the low magnification
        /// camera
        /// </summary>
		public FCProImage LowMagImage
        {
            get;
            private set;
        }

        /// <summary>
        /// The acquired image as an object from the SST library. This will be set if the image was captured using the high magnification
        /// camera
        /// </summary>
		public FCProImage HighMagImage
        {
            get;
            private set;
        }

        #endregion

        #region IFiberMeasurement

        /// <summary>
        /// The pass/fail result of an individual fiber. No result is available, so this is always null
        /// </summary>
        public Boolean? PassFailResult
        {
            get
            {
                return null;
            }
        }

        #endregion

        public FiberImageMag MagType
        {
            get;
            private set;
        }
    }
}
