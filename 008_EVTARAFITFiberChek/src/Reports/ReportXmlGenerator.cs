/*
 * Base for report XML generators. It writes the header elements shared by report types into an
 * XmlTextWriter that the subclass has already opened inside its root element. The header covers
 * device identity, app version, test date, any user fields present, the inspector line, GPS data
 * and, on request, the serialized user info. Subclasses override WriteHeaderInfo to set shared
 * state such as ReportComments, then call this version. The preview and SOR file name flags and
 * the notes and comments fields are kept here for subclasses to use.
 */
#region Using Directives
using System;
using System.Xml;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FCProDiagnostics;
#endregion

namespace EVTARA.FIT.FiberChek.Reports
{
    public abstract class ReportXmlGenerator
    {
        #region Variables and Properties

        internal static ILogger Logger = LoggingService.GetLogger(typeof(ReportXmlGenerator));

        /// <summary>
        /// Gets or sets whether to label the report as a preview
        /// </summary>
        public bool ShowAsPreview { get; set; }

        /// <summary>
        /// Whether to display the SOR file name
        /// </summary>
        public bool ShowSORFileName { get; set; }

        /// <summary>
        /// These start as empty strings so subclasses never see null before setting them.
        /// OpmReportXmlGenerator fills ReportComments from the job comments.
        /// </summary>
        protected string ReportComments = "";
        protected string ReportNotes = "";

        #endregion

        #region Utilities

        /// <summary>
        /// Writes header information
        /// </summary>
        /// <param name="xmlWriter">Xml writer</param>
        /// <param name="info">Report info</param>
        protected virtual void WriteHeaderInfo(XmlTextWriter xmlWriter, IReportInfo info)
        {
            // Both arguments are checked before anything is written, so a null argument leaves the
            // writer untouched.
            if (xmlWriter == null) throw new ArgumentNullException("xmlWriter");
            if (info == null) throw new ArgumentNullException("info");

            // Device elements are written only when device info exists; without it they are
            // absent, not empty.
            if (info.DeviceInfo != null)
            {
                xmlWriter.WriteElementString("InstrumentVersion", info.DeviceInfo.SerialNumber);
                xmlWriter.WriteElementString("SoftwareVersion", info.DeviceInfo.SoftwareVersion);
                xmlWriter.WriteElementString("HardwareVersion", info.DeviceInfo.HardwareVersion);
                xmlWriter.WriteElementString("ModelNumber", info.DeviceInfo.ModelNumber);
                xmlWriter.WriteElementString("ProductNumber", info.DeviceInfo.ProductNumber);
                xmlWriter.WriteElementString("DeviceName", info.DeviceInfo.Name);
            }

            // The app version is attached to the report differently in the paid vs unpaid fiberchek version.
            // For paid FC, we use the single digit version number (eg. 7.2) and for unpaid FC, we use the full version number (eg. 7.2.1).
            string appVersion = PremiumPackageInfo.VersionString ?? "";

            // The null-coalescing above means the element is always written, empty when no version
            // string is set.
            xmlWriter.WriteElementString("FCProAppVersion", appVersion);

            // This is a lifted comparison: a null Timestamp compares false, so both null and
            // DateTime.MinValue print "--". GetValueOrDefault is only reached when a value is
            // present.
            string dateTested = info.Timestamp > DateTime.MinValue ? ReportUtils.FormatDate(info.Timestamp.GetValueOrDefault()) : "--";
            xmlWriter.WriteElementString("DateTested", dateTested);

            if (info.UserInfo != null)
            {
                // Each optional user field becomes an element named after the field with
                // "InfoBlock" appended. It is written only if the field is in PropertyNames, with
                // its value read as a string and localized. Absent fields leave no element at all.
                if (info.UserInfo.PropertyNames.Contains(UserField.CompanyName))
                    xmlWriter.WriteElementString(UserField.CompanyName + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.CompanyName).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.CompanyStreetAddress1))
                    xmlWriter.WriteElementString(UserField.CompanyStreetAddress1 + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.CompanyStreetAddress1).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.CompanyStreetAddress2))
                    xmlWriter.WriteElementString(UserField.CompanyStreetAddress2 + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.CompanyStreetAddress2).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.City))
                    xmlWriter.WriteElementString(UserField.City + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.City).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.State))
                    xmlWriter.WriteElementString(UserField.State + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.State).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.Country))
                    xmlWriter.WriteElementString(UserField.Country + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.Country).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.PostalCode))
                    xmlWriter.WriteElementString(UserField.PostalCode + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.PostalCode).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.Contact))
                    xmlWriter.WriteElementString(UserField.Contact + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.Contact).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.Email))
                    xmlWriter.WriteElementString(UserField.Email + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.Email).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.Phone))
                    xmlWriter.WriteElementString(UserField.Phone + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.Phone).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.Fax))
                    xmlWriter.WriteElementString(UserField.Fax + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.Fax).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.Job))
                    xmlWriter.WriteElementString(UserField.Job + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.Job).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.OpticalPath))
                    xmlWriter.WriteElementString(UserField.OpticalPath + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.OpticalPath).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.PlannedRouteDescription))
                    xmlWriter.WriteElementString(UserField.PlannedRouteDescription + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.PlannedRouteDescription).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.PlannedRouteLength))
                    xmlWriter.WriteElementString(UserField.PlannedRouteLength + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.PlannedRouteLength).Localize()); 
                if (info.UserInfo.PropertyNames.Contains(UserField.OwnersName))
                    xmlWriter.WriteElementString(UserField.OwnersName + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.OwnersName).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.WorkOrderNumber))
                    xmlWriter.WriteElementString(UserField.WorkOrderNumber + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.WorkOrderNumber).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.PurchaseOrderNumber))
                    xmlWriter.WriteElementString(UserField.PurchaseOrderNumber + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.PurchaseOrderNumber).Localize());                
                if (info.UserInfo.PropertyNames.Contains(UserField.ODF))
                    xmlWriter.WriteElementString(UserField.ODF + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.ODF).Localize());                
                if (info.UserInfo.PropertyNames.Contains(UserField.ODFPosition))
                    xmlWriter.WriteElementString(UserField.ODFPosition + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.ODFPosition).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.NetworkId))
                    xmlWriter.WriteElementString(UserField.NetworkId + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.NetworkId).Localize());
                if (info.UserInfo.PropertyNames.Contains(UserField.TestAccessReference))
                    xmlWriter.WriteElementString(UserField.TestAccessReference + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.TestAccessReference).Localize());                
                if (info.UserInfo.PropertyNames.Contains(UserField.OperatorCode))
                    xmlWriter.WriteElementString(UserField.OperatorCode + "InfoBlock", info.UserInfo.GetProperty<string>(UserField.OperatorCode).Localize());
               
                // The inspector text joins name and title with ", ". Both set gives "Name, Title",
                // a title alone gives just the title, and neither gives an empty Inspector
                // element. That element is still written whenever UserInfo exists.
                string inspectorInfo = "";
                if (info.UserInfo.InspectorName != "")
                {
                    inspectorInfo = info.UserInfo.InspectorName;
                }

                if (info.UserInfo.InspectorTitle != "")
                {
                    inspectorInfo += (inspectorInfo == "" ? "" : ", ") + info.UserInfo.InspectorTitle;
                }

                if (inspectorInfo != "")
                {
                    xmlWriter.WriteElementString("Inspector", inspectorInfo.Localize());
                }
                else
                {
                    xmlWriter.WriteElementString("Inspector", "");
                }
            }

            // GPSData is written whether or not UserInfo exists.
            xmlWriter.WriteElementString("GPSData", info.GPSData);
            // UserInfo must be non-null when this flag is set, since its Serialize output is
            // embedded here as element text.
            if (info.IncludeFCProUserInfo)
            {
                xmlWriter.WriteElementString("FCProUserInfo", info.UserInfo.Serialize());
            }
        }

        #endregion
    }
}
