using System;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Globalization;

using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Calibrations
{
  /// <summary>
  /// Metadata of a calibration, written along with the calibration XML.
  /// 
  /// Members are public and settable rather than read-only to make XML (de)serialization easy using the
  /// System.Xml.Serialization mechanism. This is fine since the class need not be robust against modification
  /// in mid-usage, and the serialized instances returned from FCPro should not be changed.
  /// 
  /// System.Xml.Linq is also used for serializing and deserializing to XML.
  /// It's interesting that the overly verbose System.Xml.Serialization.XmlElement is used along
  /// with System.Xml.Linq. So doing, things can be fine-tuned in the deserialization process.
  /// </summary>
  [Serializable]
  public class CalibrationMetadata : IFCProDBPersistable, ICopyable<CalibrationMetadata>
  {
    private Calibration m_parent;

    internal CalibrationMetadata(Calibration parent)
    {
      m_parent = parent;
    }

    /// <summary>
    /// Microscope name for metadata.
    /// </summary>
    public string MicroscopeName { get; set; }
    public bool IsActive { get; set; }
    public int SortIndex { get; set; }

    public FiberType FiberType { get; set; }

    /// <summary>
    /// Transient info, FCPro specific. For UI calibrations, the metadata is transient and 
    /// not represented as XML
    /// </summary>
    public bool IsNewCalibration { get; internal set; }
    public bool IsCopy { get; set; }
    public string OriginalName { get; set; }

    /// <summary>
    /// Got this calibration from a P5000i adaptor
    /// </summary>
    internal bool IsFromP5000i { get; set; }

    /// <summary>
    /// CM - Just reset the modification status.
    /// </summary>
    internal void ResetModificationStatus()
    {
      IsNewCalibration = false;
      IsCopy = false;
      OriginalName = m_parent.Name;
    }


    #region IFCProDBPersistable Impl

    public XElement ToXElement()
    {
      var elm = new XElement("Metadata",
                             new XAttribute("MicroscopeName", MicroscopeName),
                             new XAttribute("IsActive", IsActive.ToString(CultureInfo.InvariantCulture)),
                             new XAttribute("SortIndex", SortIndex.ToString(CultureInfo.InvariantCulture)),
                             new XAttribute("FiberType", FiberTypeUtils.GetName(this.FiberType))
                            );

      XSource = elm;

      return elm;
    }

    /// <summary>
    /// Reads the metadata from its XML element.
    /// </summary>
    /// <param name="e"></param>
    public void FromXElement(XElement e)
    {
      MicroscopeName = e.Attribute("MicroscopeName").Value;
      IsActive = bool.Parse(e.Attribute("IsActive").Value);
      SortIndex = int.Parse(e.Attribute("SortIndex").Value, CultureInfo.InvariantCulture);

      FiberType = FiberTypeUtils.FromString(e.Attribute("FiberType").Value);

      XSource = e;
    }

    /// <summary>
    /// Reflects file content in RAM...
    /// </summary>
    public XElement XSource { get; set; }

    public void UpdateXSource()
    {
      XSource.Attribute("MicroscopeName").Value = MicroscopeName;
      XSource.Attribute("IsActive").Value = IsActive.ToString(CultureInfo.InvariantCulture);
      XSource.Attribute("SortIndex").Value = SortIndex.ToString(CultureInfo.InvariantCulture);

      XSource.Attribute("FiberType").Value = FiberTypeUtils.GetName(this.FiberType);
    }
    #endregion


    #region ICopyable<CalibrationMetadata> Impl

    public CalibrationMetadata Clone()
    {
      // this is not needed in FCPro.
      throw new NotSupportedException();
    }

    public void CopyFrom(CalibrationMetadata other)
    {
      MicroscopeName = other.MicroscopeName;
      IsActive = other.IsActive;
      SortIndex = other.SortIndex;

      FiberType = other.FiberType;

      IsFromP5000i = other.IsFromP5000i;
    }
    #endregion

  }
}
