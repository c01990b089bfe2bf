/*
 * Turns an imported image package (a result XML string plus low and high magnification images and
 * feature masks) into a UserInfo and a CombinedInspectionResult. The XML is loaded through
 * XMLSupport.SafeXmlLoad, which retries with escaped element text when the first parse throws an
 * XmlException. Raw results for both magnifications are read from that one document.
 * CreateSingleInspectionResult then wraps them with their images and the profile. After that the
 * combined result gets a timestamp, focus data, overlays, linked OPM readings, auxiliary info and
 * a mapped error code. Any exception is logged, and both outputs are reset to null with false
 * returned.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Inspection
{
	public class SCFInspectionConverter
	{
        /// <summary>
        /// Shared by the converter and XMLSupport for error logging.
        /// </summary>
        internal static log4net.ILog Logger = log4net.LogManager.GetLogger("MicroscopeBase");

        /// <summary>
        /// Passes double.MinValue and FocusRegion.NONE as focus data; these only reach the result
        /// when the package carries no Metadata.
        /// </summary>
        public static bool BuildInspectionResult(ImportedImagePackage package,
            out UserInfo userInfo, out CombinedInspectionResult combinedResult, DateTime correctedTimestamp)
        {
            return BuildInspectionResult(package, out userInfo, out combinedResult, correctedTimestamp, double.MinValue, FocusRegion.NONE);
        }

        /// <summary>
        /// Returns true only when the XML loads and every step below completes; on false both
        /// outputs are null.
        /// </summary>
        public static bool BuildInspectionResult(ImportedImagePackage package,
			out UserInfo userInfo, out CombinedInspectionResult combinedResult, 
            DateTime correctedTimestamp, double focusVal, FocusRegion focusReg,string label=null, 
            InspectionProfile curProfile = null)
		{
			bool retVal = false;

			try
			{
				// Out parameters need a value on every path, so a failed XML load leaves both null
				// and the method returns false.
				userInfo = null;
				combinedResult = null;

				//First, crack the XML Data into an XML Document.
				XmlDocument document = new XmlDocument();

				// A null TestResultXML or XML that cannot be loaded even after repair skips all
				// conversion.
				if (package.TestResultXML != null && XMLSupport.SafeXmlLoad(document, package.TestResultXML))
				{
					// Build UserInfo
					userInfo = new UserInfo(document);

					// Build IR
					combinedResult = null;

                    VideoImage lowImage = package.LowMagImage;
                    VideoImage highImage = package.HighMagImage;

                    VideoImage lowFeatures = package.LowMagFeatures;
                    VideoImage highFeatures = package.HighMagFeatures;

                    // Safety check
                    if (highImage != null && highFeatures != null)
                    {
                        // A feature mask whose size differs from its image is discarded, e.g. a
                        // 640x480 mask beside a 1280x960 image, and the raw result is then built
                        // without a mask.
                        if (highFeatures.Width != highImage.Width || highImage.Height != highFeatures.Height)
                        {
                            highFeatures = null;
                        }
                    }

                    if (lowImage != null && lowFeatures != null )
                    {
                        if (lowFeatures.Width != lowImage.Width || lowImage.Height != lowFeatures.Height)
                        {
                            lowFeatures = null;
                        }
                    }

                    // The low result is built first, and a usable low mask causes the high mask to
                    // be dropped, so at most one magnification gets feature data from a mask.
                    RawInspectionResult lowRes = new RawInspectionResult(document, MagnificationType.Low, lowFeatures);
					if (lowFeatures != null)
					{
						highFeatures = null;
					}
					RawInspectionResult highRes = new RawInspectionResult(document, MagnificationType.High, highFeatures);

					// Each feature label is shifted down by one, e.g. 3 becomes 2, for both
					// magnifications.
					foreach (Feature feature in lowRes.Features)
					{
						feature.Label = feature.Label - 1;
					}

					foreach (Feature feature in highRes.Features)
					{
						feature.Label = feature.Label - 1;
					}

					if (lowRes != null && highRes != null)
					{
						// FiberChek Pro Evaluation
						EvaluationResult evalResult = new EvaluationResult(document);
						// A profile is built from the evaluation and document only when the caller
						// supplied none.
						if (curProfile == null)
							curProfile = new InspectionProfile(evalResult, document);

						// See if this is an OLP-82 profile. If so, just use the profile for saving pass/fail criteria
						// Strip off the 1310NotDNC stuff if it's there. The actual profile for all OLP-82 is whatever the current one selected is
						// But save the name of the profile name in the results.
						XmlNode oldProfileNode = document.SelectSingleNode("/InspectionSummary/ProfileName");

						// When a ProfileName element exists, the profile takes that name. If
						// FiberKind is also present, it is parsed case-insensitively into
						// FiberType. An unknown kind makes Enum.Parse throw, which ends in a false
						// return.
						if (oldProfileNode != null)
						{
							curProfile.Name = oldProfileNode.InnerText;

							XmlNode fiberKindNode = document.SelectSingleNode("/InspectionSummary/FiberKind");
							if (fiberKindNode != null)
							{
								curProfile.FiberType = (FiberType)Enum.Parse(typeof(FiberType), fiberKindNode.InnerText, true);
							}
						}

						// Must bump core saturation percent to low mag core saturation percent =/
						if (curProfile != null && curProfile.Criteria != null)
						{
							// The pass check uses strict less-than, so a low-mag core saturation
							// equal to the maximum fails, e.g. 5.0 against 5.0.
							curProfile.Criteria.MaxCoreSaturationPercent = lowRes.MaxCoreSaturationPercent;
							evalResult.PassesCoreSaturation = lowRes.CoreSaturationPercent < curProfile.Criteria.MaxCoreSaturationPercent;
						}

						combinedResult = new CombinedInspectionResult();
                        if (FCProEnvironment.IsATTEdition)
                        {
                            // When importing an OLP82 file from an ATT system, the array index is stored in the FiberID.Value portion
                            // of the user data (OLP82 has been renamed to the TraySlot) so it gets mapped to the FiberIdNameField (the FiberId on the SCFs
                            // has been renamed to TraySlot)
                            combinedResult.AuxInfoPersistent.Set("TraySlot", userInfo.FiberIDNameField.Value);
                            // Marks results imported this way so they can be told apart later.
                            combinedResult.AuxInfoPersistent.Set("OLP82IMPORT-ATT", true);
                        }
						// Retrieve the timestamp - Android 4.2.2. does not support Image Metadata
                        DateTime selectTime = DateTime.Now;
                        if (package.Metadata != null)
                            selectTime = package.Metadata.TimeStamp;

					    if (correctedTimestamp != DateTime.MinValue)                        
                            selectTime = correctedTimestamp;						
					
						double focusValue = 0;//Preset to zero
						FocusRegion focusRegion = FocusRegion.NONE;// Preset to none					
						
						// Focus data comes from Metadata when present; otherwise the caller's
						// focusVal and focusReg are used, which from the short overload are
						// double.MinValue and NONE.
						if (package.Metadata != null)
						{
							// Extract the fiber name
                            if (package.Metadata.DisplayName != null)
                                combinedResult.FiberName = package.Metadata.DisplayName;
                            
                            combinedResult.InspectionTimeStamp = selectTime;
								
						    focusValue = package.Metadata.FocusValue;													
                            focusRegion = (FocusRegion)package.Metadata.FocusRegion;                            													
						}
                        else
                        {
                            // ANDROID does not suuport IMAGE METADATA so the data has to be obtained in another way
                            combinedResult.InspectionTimeStamp = selectTime;
                            focusValue = focusVal;							
                            focusRegion = focusReg;                            						
                        }

						// The same EvaluationResult instance is shared by the combined result and
						// both magnifications.
						if (lowImage != null)
						{
							// FiberChek 2 lower compatible Inspection Result
							combinedResult.LowMagResult = CreateSingleInspectionResult(lowImage, lowRes, curProfile);
							combinedResult.CombinedEvaluation = evalResult;
                            combinedResult.LowMagResult.Evaluation = evalResult;							
						}

						if (highImage != null)
						{
							// FiberChek 2 lower compatible Inspection Result
							combinedResult.HighMagResult = CreateSingleInspectionResult(highImage, highRes, curProfile);
							// Fiber centre values are divided by ten, e.g. 6405 becomes 640.5
							// pixels, overwriting whatever the raw result read from the XML.
							combinedResult.HighMagResult.RawResult.XGlassCenterPix = highImage.FiberCenterX / 10d;
							combinedResult.HighMagResult.RawResult.YGlassCenterPix = highImage.FiberCenterY / 10d;
						    combinedResult.CombinedEvaluation = evalResult;
                            combinedResult.HighMagResult.Evaluation = evalResult;			                            
						}

						// Overlays are built only after both magnification results exist, because
						// each BuildOverlays call receives the other magnification's result, which
						// may be null.
						if (combinedResult.LowMagResult != null)
						{
							combinedResult.LowMagResult.Image.BuildOverlays(combinedResult.LowMagResult, combinedResult.HighMagResult);
							
							combinedResult.LowMagResult.Image.Metadata.FocusQuality = focusValue;
							combinedResult.LowMagResult.Image.Metadata.FocusRegion = focusRegion;							
								// Build high mag overlays, need low mag center data first =/					
						}
                        
						if (combinedResult.HighMagResult != null)
						{							
							combinedResult.HighMagResult.Image.BuildOverlays(combinedResult.HighMagResult, combinedResult.LowMagResult);                            
							combinedResult.HighMagResult.Image.Metadata.FocusQuality = focusValue;
							combinedResult.HighMagResult.Image.Metadata.FocusRegion = focusRegion;							
						}

						// Handle bound OPM data from the package.
						if (package.LinkedOPMData != null)
						{
							// Records are appended in package order to the readings already on the
							// result.
							foreach (OPMRecord record in package.LinkedOPMData.Records)
							{								
								combinedResult.LinkedOPMReadings.Add(record);								
							}
						}

						XmlNode projectNameNode = document.SelectSingleNode("/InspectionSummary/ProjectName");
						if (projectNameNode != null)
						{
							combinedResult.AuxInfo.Set("ProjectName", projectNameNode.InnerText);
						}

						// A Label element in the XML wins over the label argument; if neither is
						// present, no MicroscopeSerialNo is stored.
						XmlNode microscopeSerialNoNode = document.SelectSingleNode("/InspectionSummary/Label");

						if (microscopeSerialNoNode != null)
						{
							combinedResult.AuxInfoPersistent.Set("MicroscopeSerialNo", microscopeSerialNoNode.InnerText);
						}                        
                        else if (!String.IsNullOrEmpty(label))
                        {
                            // On ANDROID, the SCF-C does not have a label set so an empty label will be supplied. In that case the default
                            // "FiberChek" is returned. We want to use the HUB id                            
                            combinedResult.AuxInfoPersistent.Set("MicroscopeSerialNo", label);
                        }
                        
						// Codes -3 and -4 both map to access denied; -7 and every unlisted value
						// map to unknown error.
						switch ((int) package.TestErrorCode)
						{
							case 0:
								combinedResult.InspectionCode = ErrorCode.None;
								break;

							case -1:
								combinedResult.InspectionCode = ErrorCode.Inspection_ImageFail;
								break;

							case -2:
								combinedResult.InspectionCode = ErrorCode.Inspection_FindHole;
								break;

							case -4:
							case -3:
								combinedResult.InspectionCode = ErrorCode.Inspection_AccessDenied;
								break;

							case -5:
								combinedResult.InspectionCode = ErrorCode.Inspection_LowMagCentration;
								break;

							case -6:
								combinedResult.InspectionCode = ErrorCode.Inspection_HighMagFocusTooLow;
								break;

							case -7:
								combinedResult.InspectionCode = ErrorCode.Inspection_UnknownError;
								break;

							default:
								combinedResult.InspectionCode = ErrorCode.Inspection_UnknownError;
								break;
						}

						retVal = true;
					}
				}
			}
			catch (Exception ex)
			{
				// The fallback name is used only without Metadata; DisplayName itself may still be
				// null.
				string name = "<no-name>";
				if (package.Metadata != null)
				{
					name = package.Metadata.DisplayName;
				}
				Logger.Error(String.Format("An unknown error occured while converting image package named \"{0}\" to inspection result.", name), ex);
				retVal = false;
				userInfo = null;
				combinedResult = null;
			}

			return retVal;
		}


		/// <summary>
		/// With a null image the returned result has all properties null. Evaluation is never set
		/// here; the caller assigns it.
		/// </summary>
		private static SingleInspectionResult CreateSingleInspectionResult(VideoImage image, RawInspectionResult rawResult, InspectionProfile curProfile)
		{
			SingleInspectionResult retVal = new SingleInspectionResult();
            
            if (image != null)
            {
                retVal.Image = new FCProImage(SCFMicroscope.CreateBitmap(image));
                // Nanometres per pixel become micrometres, e.g. 250 nm gives 0.25 µm.
                retVal.Image.Metadata.MicronsPerPixel = (image.NMPerPixel / 1000d);
                retVal.Image.Metadata.MicroscopeType = MicroscopeType.FBPi;
                
                retVal.RawResult = rawResult;                    

                retVal.Profile = curProfile;                
            }
            return retVal;
		}
        public class XMLSupport
        {
            /// <summary>
            /// Repairs the XML one line at a time. On a line holding one of the listed opening
            /// tags, the text up to the first matching closing tag is cleaned and escaped, and the
            /// line is rebuilt from those elements alone. For example, "&lt;Company&gt;A &amp;
            /// B&lt;/Company&gt;" becomes "&lt;Company&gt;A &amp;amp; B&lt;/Company&gt;". Text
            /// outside the rebuilt elements on that line is dropped.
            /// </summary>
            private static string FixXMLErrors(string xmlData)
            {
                List<string> elementsWithAmpersands = new List<string>()
                            {
                                "<Company>", "<Address>", "<Customer>", "<Location>", 
                                "<JobID>", "<Operator>", "<OperatorID>","<CableID>", 
                                "<Connector>", "<FiberID>", "<JobComments>", "<ProfileName>"                                                            
                            };

                // Splitting on '\n' leaves any '\r' on each line, and the Trim below removes it;
                // output lines end with Environment.NewLine.
                List<string> xmlLines = new List<string>(xmlData.Split('\n'));
                StringBuilder correctedXMLData = new StringBuilder();

                foreach (string line in xmlLines)
                {
                    string correctedLine = String.Empty;

                    foreach (string tag in elementsWithAmpersands)
                    {
                        if (line.Contains(tag))
                        {
                            string closeTag = tag.Replace("<", "</");
                            int dataStart = line.IndexOf(tag) + tag.Length;
                            // A missing closing tag gives -1 here, so the length goes negative and
                            // the line stays unrepaired, as does an element with empty content.
                            int dataEnd = line.IndexOf(closeTag);
                            int dataLength = dataEnd - dataStart;

                            if (dataLength > 0)
                            {
                                // Sanitize the data between the tags.
                                string dataToSanitize = CleanInvalidXmlChars(line.Substring(dataStart, dataLength));
                                  
                                // This will properly escape the entire string.
                                correctedLine += string.Format("{0}{1}{2}", tag, SecurityElement.Escape(dataToSanitize), closeTag);
                            }
                        }
                    }

                    // Add the original line or, if it had an element with an error, the corrected line.
                    correctedXMLData.AppendLine((correctedLine.Length > 0) ? correctedLine.Trim() : line.Trim());
                }

                return correctedXMLData.ToString();
            }

            // Removing invalid XML characters by REGEX for all input fields
            public static string CleanInvalidXmlChars(string text)
            {
                // Keeps tab, LF, CR and everything from U+0020 to U+FFFD, including surrogate
                // halves; it removes other control characters below U+0020 plus U+FFFE and U+FFFF.
                string vpattern = @"[^\x09\x0A\x0D\x20-\uD7FF\uD800-\uDFFF\uE000-\uFFFD]";
                return Regex.Replace(text, vpattern, "");
            }

            /// <summary>
            /// Clearing XmlResolver stops the document from resolving external resources. Only an
            /// XmlException from the first parse triggers repair. Any failure of the repaired parse
            /// is logged and returns false, and the document may then hold partial or earlier
            /// content.
            /// </summary>
            public static bool SafeXmlLoad(XmlDocument doc, string xmlData)
            {
                doc.XmlResolver = null;
                try
                {
                    doc.LoadXml(xmlData);
                }
                catch (XmlException)
                {
                    try
                    {
                        doc.LoadXml(FixXMLErrors(xmlData));
                    }
                    catch (Exception e)
                    {
                        SCFInspectionConverter.Logger.Error("Unable to fix XML Errors", e);
                        return false;
                    }
                }

                return true;
            }
        }
	}
}
