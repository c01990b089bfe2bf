using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Globalization;

using EVTARA.FIT.FiberChek.Database;


#pragma warning disable 162 // Unreachable code


namespace EVTARA.FIT.FiberChek.Calibrations
{
  /// <summary>
  /// This type represents a single calibration. It should have all the information needed for a
  /// microscope configuration so that FCPro could use it for testing.
  /// 
  /// Members are public and settable rather than read-only to make XML (de)serialization easy using the
  /// System.Xml.Serialization mechanism. This is fine since the class need not be robust against modification
  /// in mid-usage, and the serialized instances returned from FCPro should not be changed.
  /// 
  /// System.Xml.Linq is also used for serializing and deserializing to XML.
  /// It's interesting that the overly verbose System.Xml.Serialization.XmlElement is used along
  /// with System.Xml.Linq. So doing, things can be fine-tuned in the deserialization process.
  /// 
  /// NOTE: DO NOT switch MinRawFocus and NominalRawFocus.
  /// </summary>
  [Serializable]
  public class Calibration : 
    IFCProDBPersistable,
    IEquatable<Calibration>,
    ICopyable<Calibration>,
    ICopyableWithMetadata<Calibration>,
    IEqualityComparer<Calibration>
  {
    #region Data Members

    private string m_name;
    private string m_originalName;

    private FiberType m_fiberType;

    private string m_microscopeName; 

    #endregion


    #region Construction & Initialization

    /// <summary>
    /// parameterless ctor needed for XML deserizlization... and not much more.
    /// </summary>
    public Calibration()
    {
      // Metadata must exist before anything touches MicroscopeName or FiberType, since both
      // properties read and write through it.
      Metadata = new CalibrationMetadata(this);

      Metadata.IsActive = true;
      Metadata.SortIndex = -1;

      // actual initialization, this ctor is used for empty slots in the 10 calibrations.
      Name = string.Empty;
      Metadata.OriginalName = string.Empty;

      // Defaults for empty slots: 15 ms exposures and 1 micron per pixel.
      HighMagExposureLive = 15;
      LowMagExposureLive = 15;
      HighMagExposureStill = 15;
      LowMagExposureStill = 15;
      MicronsPerPixel = 1;
    }

    /// <summary>
    /// This is the parameterized ctor used to create calibrations saved to user value XML
    /// </summary>
    public Calibration(
      string microscopeName,
      string name,
      double claddingDiameterUM,
      double coreDiameterUM,
      double highMagExpLive,
      double highMagExpStill,
      double lowMagExpLive,
      double lowMagExpStill,
      double mpp,
      FiberType fiberType)
    {
      // Create Metadata first, because MicroscopeName and FiberType below store into it.
      Metadata = new CalibrationMetadata(this);

      Metadata.IsActive = true;
      Metadata.SortIndex = -1;

      MicroscopeName = microscopeName;
      Name = name;
      // OriginalName starts equal to the given name.
      Metadata.OriginalName = name;
      HighMagExposureLive = highMagExpLive;
      LowMagExposureLive = lowMagExpLive;
      HighMagExposureStill = highMagExpStill;
      LowMagExposureStill = lowMagExpStill;
      MicronsPerPixel = mpp;
      FiberType = fiberType;
    }
    #endregion


    #region Public API

    /// <summary>
    /// Name of this calibration
    /// </summary>
    [XmlElement]
    public string Name
    {
      get
      {
        return m_name;
      }
      set
      {
        m_name = value;
      }
    }

    /// <summary>
    /// The microscope name for this calibration.
    /// </summary>
    [XmlIgnore]
    public string MicroscopeName
    {
      get
      {
        return Metadata.MicroscopeName;
      }
      set
      {
        Metadata.MicroscopeName = value;
      }
    }

    // FiberType is kept in the metadata
    [XmlIgnore]
    public FiberType FiberType
    {
      get
      {
        return Metadata.FiberType;
      }
      set
      {
        Metadata.FiberType = value;
      }
    }

    /// <summary>
    /// Exposure (in milliseconds) for live high-mag review. Has default value.
    /// </summary>
    [XmlElement]
    public double HighMagExposureLive { get; set; }

    /// <summary>
    /// Microscope exposure (in milliseconds) for capturing image for high-mag analysis. Has
    /// calibration wizards must explicitly set this value for a new calibration using the
    /// microscope's current state.
    /// </summary>
    [XmlElement]
    public double HighMagExposureStill { get; set; }

    /// <summary>
    /// Exposure (in milliseconds) for live low-mag review. Has default value.
    /// </summary>
    [XmlElement]
    public double LowMagExposureLive { get; set; }

    /// <summary>
    /// Microscope exposure (in milliseconds) for capturing image for low-mag analysis. Has
    /// calibration wizards must explicitly set this value for a new calibration using the
    /// microscope's current state.
    /// </summary>
    [XmlElement]
    public double LowMagExposureStill { get; set; }

    /// <summary>
    /// Microns to pixel conversion. Has default value which must be overriden when active 
    /// with values from actual observations using a fiber standard.
    /// </summary>
    [XmlElement]
    public double MicronsPerPixel { get; set; }

    /// <summary>
    /// True if should be deleted when users saves the microscope definition.
    /// </summary>
    [XmlIgnore]
    public bool IsMarkedForDeletion { get; set; }

    /// <summary>
    /// This is the focus used for 25um nominal fiber core.
    /// </summary>
    public double NominalRawFocus { get; set; }

    /// <summary>
    /// This is the focus at pixel zero, which should be the minimum focus.
    /// </summary>
    public double MinRawFocus { get; set; }


    /// <summary>
    /// Zero means not written to XML.
    /// </summary>
    public double Gain { get; set; }


    public bool DynamicMPP { get; set; }

    /// <summary>
    /// Zero means not written to XML.
    /// </summary>
    public int AutoFocusOffset { get; set; }


    /// <summary>
    /// Nothing fancy: display the user-given name
    /// </summary>
    public override string ToString()
    {
      return Name;
    }

    /// <summary>
    /// Testing and debug
    /// </summary>
    public string DebugInfo
    {
      get
      {
        Func<uint, string> converter = (nonegative) => 
        {
          return nonegative.ToString("X8");
        };

        // This is the inherited object hash, not the name-based comparer hash, so equal
        // calibrations can show different values. Casting to uint shows negatives as hex, e.g. -1
        // gives FFFFFFFF.
        return string.Format("{0} ({1}, {2})", Name, Metadata.SortIndex, converter((uint) GetHashCode()));
      }
    }

    #endregion


    #region IFCProDBPersistable Impl

    /// <summary>
    /// CM - added in for metadata calibration
    /// </summary>
    [XmlElement]
    public CalibrationMetadata Metadata { get; private set; }

    public XElement ToXElement()
    {
      // Invariant culture keeps '.' as the decimal separator whatever the locale, which matches
      // the parsing in FromXElement.
      var elm = new XElement("Calibration",
         new XAttribute("Name", Name),
         new XElement("HighMagExposureLive", HighMagExposureLive.ToString(CultureInfo.InvariantCulture)),
         new XElement("HighMagExposureStill", HighMagExposureStill.ToString(CultureInfo.InvariantCulture)),
         new XElement("LowMagExposureLive", LowMagExposureLive.ToString(CultureInfo.InvariantCulture)),
         new XElement("LowMagExposureStill", LowMagExposureStill.ToString(CultureInfo.InvariantCulture)),
         new XElement("MicronsPerPixel", Math.Round(MicronsPerPixel, 6).ToString(CultureInfo.InvariantCulture))
      );

      // Both focus elements are written together when either is nonzero, e.g. MinRawFocus 0 and
      // NominalRawFocus 12.5 writes both.
      if (MinRawFocus != 0 || NominalRawFocus != 0)
      {
        elm.Add(new XContainer[] {
          new XElement("NominalRawFocus", Math.Round(NominalRawFocus, 6).ToString(CultureInfo.InvariantCulture)),
          new XElement("MinRawFocus", Math.Round(MinRawFocus, 6).ToString(CultureInfo.InvariantCulture))
        });
      }

      if (Gain != 0)
      {
        elm.Add(new XElement("Gain", Math.Round(Gain, 6).ToString(CultureInfo.InvariantCulture)));
      }

      if (DynamicMPP)
      {
        elm.Add(new XElement("DynamicMPP", true));
      }

      if (AutoFocusOffset != 0)
      {
        elm.Add(new XElement("AutoFocusOffset", AutoFocusOffset.ToString(CultureInfo.InvariantCulture)));
      }

      // CM - new metadata for calibration
      elm.Add(Metadata.ToXElement());

      // Keep the produced element so a later UpdateXSource can edit it in place.
      XSource = elm;

      return elm;
    }

    public void FromXElement(XElement e)
    {
      // A missing Name attribute or a missing required exposure or MPP element throws. Optional
      // elements that are absent leave the current value untouched, which is 0/false on a fresh
      // instance.
      Name = e.Attribute("Name").Value;
      HighMagExposureLive = double.Parse(e.Element("HighMagExposureLive").Value, CultureInfo.InvariantCulture);
      HighMagExposureStill = double.Parse(e.Element("HighMagExposureStill").Value, CultureInfo.InvariantCulture);
      LowMagExposureLive = double.Parse(e.Element("LowMagExposureLive").Value, CultureInfo.InvariantCulture);
      LowMagExposureStill = double.Parse(e.Element("LowMagExposureStill").Value, CultureInfo.InvariantCulture);
      MicronsPerPixel = double.Parse(e.Element("MicronsPerPixel").Value, CultureInfo.InvariantCulture);

      XElement elm = e.Element("NominalRawFocus");
      if (elm != null)
        NominalRawFocus = double.Parse(elm.Value, CultureInfo.InvariantCulture);

      elm = e.Element("MinRawFocus");
      if (elm != null)
        MinRawFocus = double.Parse(elm.Value, CultureInfo.InvariantCulture);

      elm = e.Element("Gain");
      if (elm != null)
        Gain = double.Parse(elm.Value, CultureInfo.InvariantCulture);

      elm = e.Element("DynamicMPP");
      if (elm != null)
        DynamicMPP = bool.Parse(elm.Value);

      elm = e.Element("AutoFocusOffset");
      if (elm != null)
        AutoFocusOffset = int.Parse(elm.Value, CultureInfo.InvariantCulture);

      // CM - new metadata for the calibration
      Metadata.FromXElement(e.Element("Metadata"));

      // This runs after Metadata.FromXElement, so whatever OriginalName the metadata loaded is
      // replaced by the loaded Name.
      Metadata.OriginalName = Name;
      Metadata.IsNewCalibration = false;

      XSource = e;
    }

    /// <summary>
    /// The XML source of this calibration. It could differ from state of the members as far as
    /// names are concerned, for instance if the UpdateXSource method is not called after a rename.
    /// </summary>
    public XElement XSource { get; set; }

    /// <summary>
    /// Updates the XML source, but not the file on disk.
    /// </summary>
    public void UpdateXSource()
    {
      // This needs XSource set by ToXElement or FromXElement first, and it assumes the required
      // elements are present.
      XSource.Attribute("Name").Value = Name;

      XSource.Element("HighMagExposureLive").Value = HighMagExposureLive.ToString(CultureInfo.InvariantCulture);
      XSource.Element("HighMagExposureStill").Value = HighMagExposureStill.ToString(CultureInfo.InvariantCulture);
      XSource.Element("LowMagExposureLive").Value = LowMagExposureLive.ToString(CultureInfo.InvariantCulture);
      XSource.Element("LowMagExposureStill").Value = LowMagExposureStill.ToString(CultureInfo.InvariantCulture);
      XSource.Element("MicronsPerPixel").Value = Math.Round(MicronsPerPixel, 6).ToString(CultureInfo.InvariantCulture);

      XElement elm;
      // Unlike Gain and the elements below it, a zero focus never removes an existing element. The
      // element keeps its previous text.
      if (NominalRawFocus != 0)
      {
        elm = XSource.Element("NominalRawFocus");
        if (elm == null)
        {
          elm = new XElement("NominalRawFocus");
          XSource.Add(elm);
        }

        elm.Value = Math.Round(NominalRawFocus, 6).ToString(CultureInfo.InvariantCulture);
      }

      if (MinRawFocus != 0)
      {
        elm = XSource.Element("MinRawFocus");
        if (elm == null)
        {
          elm = new XElement("MinRawFocus");
          XSource.Add(elm);
        }

        elm.Value = Math.Round(MinRawFocus, 6).ToString(CultureInfo.InvariantCulture);
      }

      // Gain, DynamicMPP and AutoFocusOffset are removed when zero/false, which matches ToXElement
      // omitting them.
      elm = XSource.Element("Gain");
      if (Gain != 0)
      {
        if (elm == null)
        {
          elm = new XElement("Gain");
          XSource.Add(elm);
        }

        elm.Value = Math.Round(Gain, 6).ToString(CultureInfo.InvariantCulture);
      }
      else if (elm != null)
      {
        elm.Remove();
      }

      elm = XSource.Element("DynamicMPP");
      if (DynamicMPP)
      {
        if (elm == null)
        {
          elm = new XElement("DynamicMPP");
          XSource.Add(elm);
        }

        // bool.Parse ignores case, so this "True" and the "true" written by ToXElement both read
        // back.
        elm.Value = "True";
      }
      else if (elm != null)
      {
        elm.Remove();
      }

      elm = XSource.Element("AutoFocusOffset");
      if (AutoFocusOffset != 0)
      {
        if (elm == null)
        {
          elm = new XElement("AutoFocusOffset");
          XSource.Add(elm);
        }

        elm.Value = AutoFocusOffset.ToString(CultureInfo.InvariantCulture);
      }
      else if (elm != null)
      {
        elm.Remove();
      }

      // CM
      Metadata.UpdateXSource();  
    }

    #endregion


    #region Copy / Clone / Equals

    /// <summary>
    /// Performs a deep copy to a newly created calibration.
    /// </summary>
    public Calibration Clone()
    {
      var clon = new Calibration();
      clon.CopyFrom(this);
      // These are set explicitly after CopyFrom so the clone keeps the source's name tracking and
      // copy/new state.
      clon.Metadata.OriginalName = this.Metadata.OriginalName;
      clon.Metadata.IsCopy = this.Metadata.IsCopy;
      clon.Metadata.IsNewCalibration = this.Metadata.IsNewCalibration;

      return clon;
    }

    public Calibration Duplicate()
    {
      var clon = new Calibration();
      // The three metadata flags below are set after CopyFrom, so whatever CopyFrom left in them
      // is overwritten. Keep that order.
      clon.CopyFrom(this, true);

      clon.Metadata.OriginalName = "";
      clon.Metadata.IsCopy = true;
      clon.Metadata.IsNewCalibration = true;

      return clon;
    }

    /// <summary>
    /// Performs a deep copy from an existing calibration overwriting any info in this one.
    /// </summary>
    /// <param name="other"></param>
    public void CopyFrom(Calibration other)
    {
      // This overload always copies the metadata too.
      CopyFrom(other, true);
    }

    public void CopyFrom(Calibration other, bool includeMetadata)
    {
      // == is a reference comparison here. Equals would match any calibration with the same name
      // and microscope and skip a copy that is still needed.
      if (this == other)                         
        return;

      Name = other.Name;
      HighMagExposureLive = other.HighMagExposureLive;
      HighMagExposureStill = other.HighMagExposureStill;
      LowMagExposureLive = other.LowMagExposureLive;
      LowMagExposureStill = other.LowMagExposureStill;

      MicronsPerPixel = other.MicronsPerPixel;
      NominalRawFocus = other.NominalRawFocus;
      MinRawFocus = other.MinRawFocus;

      Gain = other.Gain;

      DynamicMPP = other.DynamicMPP;
      AutoFocusOffset = other.AutoFocusOffset;

      // This goes through the property into Metadata.FiberType, so fiber type is copied even when
      // includeMetadata is false. MicroscopeName is copied only with the metadata.
      FiberType = other.FiberType;

      // CM
      if (includeMetadata)
        Metadata.CopyFrom(other.Metadata);
    }

    /// <summary>
    /// Equality means full calibration name and microscope are equal.
    /// </summary>
    /// <param name="other"></param>
    public bool Equals(Calibration other)
    {
      return AreEqual(this, other);
    }

    public static bool AreEqual(Calibration c1, Calibration c2)
    {
      // Two nulls are equal. Names and microscope names are compared with string ==, which is
      // ordinal and case-sensitive.
      return
        (c1 == null && c2 == null) ||
        (c1 != null && c2 != null && c1.Name == c2.Name && c1.Metadata.MicroscopeName == c2.Metadata.MicroscopeName);
    }

    /// <summary>
    /// A full Calibration built by the parameterless ctor serves as the comparer. Only its
    /// IEqualityComparer members are meant to be used.
    /// </summary>
    public static readonly IEqualityComparer<Calibration> EqualityComparer = new Calibration();

    bool IEqualityComparer<Calibration>.Equals(Calibration x, Calibration y)
    {
      return AreEqual(x, y);
    }

    int IEqualityComparer<Calibration>.GetHashCode(Calibration cal)
    {
      // This is consistent with AreEqual: the same name and microscope give the same string. "a b"
      // + "c" and "a" + "b c" collide, but equality re-checks. A null cal throws.
      return (cal.Name + " " + cal.Metadata.MicroscopeName).GetHashCode();
    }

    #endregion
  }
}
