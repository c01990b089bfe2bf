using System;
using System.Linq;
using System.Xml.Serialization;

namespace EVTARA.FIT.FiberChek.Legacy
{
    /// <summary>
    /// Defines a calibration from key,value pairs in an XML each file can 
    /// contain multiple calibrations.  This supports the legacy calibration
    /// map because in FC Pro 2.1.1 the calibrations are registries rather than
    /// files.
    /// NOTE:  this is the c# model for reading/writing XML
    /// </summary>
    [Serializable()]
    public class Calibration
    {
        private string m_Name;
        private string m_FiberKind;
        private string m_CladdingDiameterUM;
        private string m_CoreDiameterUM;
        private string m_Index;

        private string m_Available;
        private string m_Manual;

        private string m_HighMagExposureLive;
        private string m_HighMagExposureStill;
        private string m_LowMagExposureLive;
        private string m_LowMagExposureStill;

        private string m_Value;

        #region Properties
        /// <summary>
        /// Get/Set Name property
        /// </summary>        
        [XmlAttribute()]
        public string Name 
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Get/Set FiberKind property
        /// </summary>        
        [XmlAttribute()]
        public string FiberKind 
        {
            get { return m_FiberKind; }
            set { m_FiberKind = value; }
        }

        /// <summary>
        /// Get/Set CladdingDiameterUM property
        /// </summary>        
        [XmlAttribute()]
        public string CladdingDiameterUM 
        {
            get { return m_CladdingDiameterUM; }
            set { m_CladdingDiameterUM = value; }
        }

        /// <summary>
        /// Get/Set CoreDiameterUM property
        /// </summary>        
        [XmlAttribute()]
        public string CoreDiameterUM 
        {
            get { return m_CoreDiameterUM;}
            set { m_CoreDiameterUM = value; }
        }

        /// <summary>
        /// Get/Set Index property
        /// </summary>        
        [XmlAttribute()]
        public string Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }

        /// <summary>
        /// Get/Set Available property
        /// </summary>        
        [XmlAttribute()]
        public string Available 
        {
            get { return m_Available; }
            set { m_Available = value; }
        }

        /// <summary>
        /// Get/Set Manual property
        /// </summary>        
        [XmlAttribute()]
        public string Manual
        {
            get { return m_Manual; }
            set { m_Manual = value; }
        }

        /// <summary>
        /// Get/Set HighMagExposureLive property
        /// </summary>        
        [XmlAttribute()]
        public string HighMagExposureLive 
        {
            get { return m_HighMagExposureLive; }
            set { m_HighMagExposureLive = value; }
        }

        /// <summary>
        /// Get/Set HighMagExposureStill property
        /// </summary>        
        [XmlAttribute()]
        public string HighMagExposureStill
        {
            get { return m_HighMagExposureStill; }
            set { m_HighMagExposureStill = value; }
        }

        /// <summary>
        /// Get/Set LowMagExposureLive property
        /// </summary>        
        [XmlAttribute()]
        public string LowMagExposureLive 
        {
            get { return m_LowMagExposureLive; }
            set { m_LowMagExposureLive = value; }
        }

        /// <summary>
        /// Get/Set LowMagExposureStill property
        /// </summary>        
        [XmlAttribute()]
        public string LowMagExposureStill1
        {
            get { return m_LowMagExposureStill; }
            set { m_LowMagExposureStill = value; }
        }

        [XmlAttribute()]
        public string LowMagExposureStill
        {
            get { return m_LowMagExposureStill; }
            set { m_LowMagExposureStill = value; }
        }

        /// <summary>
        /// Get/Set the Value
        /// </summary>        
        [XmlText()]
        public string Vaue
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Calibration"/> class.
        /// </summary>
        public Calibration() 
        {       
        }     
    }
}
