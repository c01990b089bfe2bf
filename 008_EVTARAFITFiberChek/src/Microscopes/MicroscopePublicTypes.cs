/*
 * Converts camera images into frame objects with padded rows and scaled metadata, and supplies
 * shared sentinel frames for the cases where no real image is available. It also maps microscope
 * types to their short names. Setting MicroscopeNames from loaded XML entries rebuilds a lookup
 * that GetFCProShortName checks first, before falling back to built-in names.
 * GetEnumFromFCProShortName needs MicroscopeNames to be set before it is called.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.SmartClassFiber;
using Microscope = EVTARA.FIT.FiberChek.Microscopes.MicroscopeBase;

namespace EVTARA.FIT.FiberChek.Microscopes
{
  public class MicroscopeFrameData : EventArgs, IVideoFrameData
  {
    #region Constructors
    /// <summary>
    /// Metadata is created here, and the other constructor chains to this one, so Metadata is never
    /// null on any instance.
    /// </summary>
    public MicroscopeFrameData() 
    {
      Metadata = new ImageMetadata();
    }

    public MicroscopeFrameData(VideoImage image) : this()
    {
      Width = image.Width;
      Height = image.Height;

      // Rows are padded to a multiple of 4 bytes. For example, width 641 at 3 bytes per pixel
      // gives 1923, and 1923 % 4 = 3, so 1 byte is added for a stride of 1924. Width 640 at 1 byte
      // per pixel stays 640.
      Stride = image.BytesPerPixel * image.Width;
      Stride = Stride + (Stride % 4 > 0 ? (4 - (Stride % 4)) : 0);

      // Only 1 and 3 bytes per pixel map to a format. Any other depth leaves PixelFormat at its
      // default value.
      switch (image.BytesPerPixel)
      {
        case 1:
          PixelFormat = PixelFormat.Format8bppIndexed;
          break;
        case 3:
          PixelFormat = PixelFormat.Format24bppRGB;
          break;
        default:
          break;
      }

      ImageBytes = image.Image;
      // Both focus values are divided by 255, so a source value of 255 becomes 1.0.
      Metadata.FocusQuality = image.FocusQuality / 255d;
      Metadata.FocusHighWaterMark = image.FocusHighWaterMark / 255d;
      // Nanometres become microns: for example, 500 nm per pixel gives 0.5.
      Metadata.MicronsPerPixel = image.NMPerPixel / 1000d;
      Metadata.FiberCircle = new FiberCircle(image.FiberCenterX, image.FiberCenterY, -1, Width, Height);
    }
    #endregion

    #region IVideoFrameData Members
    public byte[] ImageBytes { get; set; }
    public PixelFormat PixelFormat { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public int Stride { get; set; }
    public int ReferenceCount { get; set; }
    public Histogram Histogram { get; set; }
    public uint[] RawBins { get; set; }
    public double PanX { get; set; }
    public double PanY { get; set; }
    /// <summary>
    /// The physical size comes from the pixel count and the scale: 640 pixels at 0.5 microns per
    /// pixel gives 320 microns.
    /// </summary>
    public double WidthUM { get { return Width * Metadata.MicronsPerPixel; } }
    public double HeightUM { get { return Height * Metadata.MicronsPerPixel; } }
    public ImageMetadata Metadata { get; private set; }
    #endregion
  }

  /// <summary>
  /// Utility class, whose properties represent commonly-used special values for an IVideoFrameData object.
  /// </summary>
  public static class SpecialFrames
  {
    /// <summary>
    /// Every instance reports empty bytes and zero dimensions, so the sentinels below are identical
    /// in content and callers can only tell them apart by reference.
    /// </summary>
    private class SpecialFrame : IVideoFrameData
    {
      private byte[] _bytes = new byte[0];

      public byte[] ImageBytes { get { return _bytes; } }
      public PixelFormat PixelFormat { get { return PixelFormat.Undefined; } }
      public int Width { get { return 0; } }
      public int Height { get { return 0; } }
      public int Stride { get { return 0; } }
      public int ReferenceCount { get; set; }
    }

    /// <summary>
    /// Returned by IMicroscope.GetVideoFrame() when the microscope internally handled a connection loss. Subsequent calls to GetVideoFrame() should continue
    /// to return this value until the microscope is reconnected.
    /// </summary>
    public static readonly IVideoFrameData NoMicroscope = new SpecialFrame();

    /// <summary>
    /// This has the same content as NoMicroscope, so a caller must compare against this exact
    /// instance to detect it.
    /// </summary>
    public static readonly IVideoFrameData Bluetooth = new SpecialFrame();
  }

  internal class MicroscopeName : IFCProDBPersistable
  {
    public string FC2FullName { get; set; }
    public string FC2ShortName { get; set; }
    public string FCProFullName { get; set; }
    public string FCProShortName { get; set; }
    public string AutoFocusShortName { get; set; }

    /// <summary>
    /// Only reading from XML is supported; writing throws.
    /// </summary>
    public XElement ToXElement()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// The four name attributes are required, because a missing one makes Attribute return null and
    /// reading Value then throws. AutoFocusShortName is optional and stays null when absent.
    /// </summary>
    public void FromXElement(XElement e)
    {
      FC2FullName = e.Attribute("FC2FullName").Value;
      FC2ShortName = e.Attribute("FC2ShortName").Value;
      FCProFullName = e.Attribute("FCProFullName").Value;
      FCProShortName = e.Attribute("FCProShortName").Value;
      if (e.Attribute("AutoFocusShortName") != null)
        AutoFocusShortName = e.Attribute("AutoFocusShortName").Value;
      // The element that was read is kept so the source XML stays reachable from the object.
      XSource = e;
    }

    public XElement XSource { get; set; }

    public void UpdateXSource()
    {
      throw new NotSupportedException();
    }
  }

  public static class MicroscopeUtils
  {
    public static string GetFCProShortName(this MicroscopeType type)
    {
      // The lookup exists only after MicroscopeNames has been assigned. Until then, or for a type
      // that has no entry, the built-in names are used, and an unknown type returns null.
      if (MicroscopeNames != null && m_micTypeToFCPShortMap.ContainsKey(type))
        return m_micTypeToFCPShortMap[type];
      else
        switch (type)
      {
        case MicroscopeType.FBP: return "FBP-P5000";
        case MicroscopeType.FV: return "FVD-2400";
        case MicroscopeType.FV200X: return "FVD-2200";
        case MicroscopeType.FV400XL: return "FVD-2400-L";
        case MicroscopeType.FV80X: return "FVD-2080";
        case MicroscopeType.FBPi: return "FBP-P5000i";
        case MicroscopeType.FVi: return "FVDi-2400";
        case MicroscopeType.FV200Xi: return "FVDi-2200";
        case MicroscopeType.FV80Xi: return "FVDi-2080";
        case MicroscopeType.FV400XLi: return "FVDi-2400-L";
        default: return null;
      }
    }

    /// <summary>
    /// The short name is the enum member name, with FBPi handled explicitly.
    /// </summary>
    public static string GetFC2ShortName(this MicroscopeType type)
    {
      if (type == MicroscopeType.FBPi)
        return "FBPi";
      return type.ToString();
    }

    /// <summary>
    /// This covers the eight FV types, with and without the i suffix, and excludes FBP and FBPi.
    /// </summary>
    public static bool IsFVFamily(this MicroscopeType scopeType)
    {
      return scopeType == MicroscopeType.FV ||
             scopeType == MicroscopeType.FV400XL ||
             scopeType == MicroscopeType.FV200X ||
             scopeType == MicroscopeType.FV80X ||
             scopeType == MicroscopeType.FVi ||
             scopeType == MicroscopeType.FV400XLi ||
             scopeType == MicroscopeType.FV200Xi ||
             scopeType == MicroscopeType.FV80Xi;
    }

    public static bool IsFV2400Family(this MicroscopeType scopeType)
    {
      return scopeType == MicroscopeType.FV ||
             scopeType == MicroscopeType.FVi; 
    }

    /// <summary>
    /// Legacy types are the five types without the i suffix.
    /// </summary>
    public static bool IsLegacy(this MicroscopeType scopeType)
    {
      return scopeType == MicroscopeType.FV ||
          scopeType == MicroscopeType.FV400XL ||
          scopeType == MicroscopeType.FV200X ||
          scopeType == MicroscopeType.FV80X ||
          scopeType == MicroscopeType.FBP;
    }

    /// <summary>
    /// An unrecognised or null name falls through to FV instead of failing.
    /// </summary>
    public static MicroscopeType GetEnumFromFC2ShortName(string fc2ShortName)
    {
      switch (fc2ShortName)
      {
        case "FV": return MicroscopeType.FV;
        case "FBP": return MicroscopeType.FBP;
        case "FV400XL": return MicroscopeType.FV400XL;
        case "FV200X": return MicroscopeType.FV200X;
        case "FV80X": return MicroscopeType.FV80X;
        case "FBPi": return MicroscopeType.FBPi;
        case "FVi": return MicroscopeType.FVi;
        case "FV400XLi": return MicroscopeType.FV400XLi;
        case "FV200Xi": return MicroscopeType.FV200Xi;
        case "FV80Xi": return MicroscopeType.FV80Xi;
        default: return MicroscopeType.FV;
      }
    }

    /// <summary>
    /// First throws if no entry has this FCPro short name. The matching entry's FC2 short name is
    /// then mapped back to the enum.
    /// </summary>
    public static MicroscopeType GetEnumFromFCProShortName(string fcproShortName)
    {      
      return GetEnumFromFC2ShortName(MicroscopeNames.Where(n => n.FCProShortName == fcproShortName).First().FC2ShortName);
    }

    /// <summary>
    /// This reads the database entries rather than MicroscopeNames, and Single throws unless
    /// exactly one entry matches.
    /// </summary>
    internal static MicroscopeName GetMicNameFromFC2FullName(string fc2FullName)
    {
      return FCProCore.App.FCPDatabase.MicroscopeNameEntries.Where(e => e.FC2FullName == fc2FullName).Single();
    }

    /// <summary>
    /// This matches the ten types handled in the switches above.
    /// </summary>
    public const int NumMicTypes = 10;

    /// <summary>
    /// The setter rebuilds the type-to-FCPro map on every assignment, and the first entry seen for
    /// each type wins. Entries whose FC2 short name is unrecognised map to FV, so they can claim
    /// FV's slot if they appear before the real FV entry.
    /// </summary>
    internal static IEnumerable<MicroscopeName> MicroscopeNames { get { return m_microscopeNames; } set { m_microscopeNames = value; m_micTypeToFCPShortMap = new Dictionary<MicroscopeType, string>(); foreach (var name in m_microscopeNames) { var tmp = GetEnumFromFC2ShortName(name.FC2ShortName); if (!m_micTypeToFCPShortMap.ContainsKey(tmp)) m_micTypeToFCPShortMap[tmp] = name.FCProShortName; } } }

    private static IEnumerable<MicroscopeName> m_microscopeNames;
    private static IDictionary<MicroscopeType, string> m_micTypeToFCPShortMap;
  }
}
