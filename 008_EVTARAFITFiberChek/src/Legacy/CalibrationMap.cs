using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace EVTARA.FIT.FiberChek.Legacy
{
    /// <summary>
    /// This class reads an XML file for the calibration map.
    /// NOTE: this is the c# model for the XML.  This class supports
    /// the ability to read an XML file that contains the calibration
    /// mapping in FC Pro 2.1.  In FC Pro 2.2 the calibrations are stored
    /// as XML files.
    /// </summary>
    [Serializable()]
    public class CalibrationMap
    {

        private string m_Version;
        public string Version 
        {
            get { return m_Version; }
            set { m_Version = value; }
        }

        private string m_Microscope;
        [XmlAttribute()]
        public string Microscope 
        {
            get { return m_Microscope; }
            set { m_Microscope = value; }
        }

        private string m_ActiveCalibration;
        [XmlAttribute()]
        public string ActiveCalibration
        {
            get { return m_ActiveCalibration; }
            set { m_ActiveCalibration = value; }
        }

        [XmlAttribute()] // the calibration intself is an element.
        private List<Calibration> m_Calibrations = new List<Calibration>();

        [XmlElement("Calibration")]
        public Calibration[] Calibrations 
        {
            get { return m_Calibrations.ToArray(); }
            set { m_Calibrations.AddRange(value); }
        }
    }
}
