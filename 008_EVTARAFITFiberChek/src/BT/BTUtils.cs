/*
 * Reads the StandardName element texts from BTPOIList.xml in the install directory, in the BT
 * edition only, and caches them for later reads.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using EVTARA.FIT.FiberChek.Calibrations;

namespace EVTARA.FIT.FiberChek.BT
{
  public static class BTUtils
  {
    static List<string> _POIList;
    public static IEnumerable<string> POIList
    {
      get
      {
        // The load runs on every get while the cache is null, so a missing file, a failed load or
        // a non-BT edition yields an empty sequence, and a later get tries again.
        if (_POIList == null && FCProEnvironment.IsBTEdition)
        {
          try
          {
            string path = Path.Combine(FCProCore.App.InstallDirectory, "BTPOIList.xml");
            if (File.Exists(path))
            {
              var doc = new XmlDocument();
              doc.Load(path);
              _POIList = doc.SelectNodes("//StandardName").OfType<XmlElement>().Select(e => e.InnerText).ToList();
            }
          }
          catch (Exception e)
          {
            FCProCore.Logger.Error(e);
          }
        }

        if (_POIList == null)
          return Enumerable.Empty<string>();

        return _POIList;
      }
    }
  }
}
