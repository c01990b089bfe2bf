/*
 * Turns fibre inspection results into a displayable image package: a grayscale picture plus a
 * GraphicOverlay of scratch lines, zone and ring circles, a defect-coloured bitmap and a per-pixel
 * tooltip grid. An instance is built from an existing image, another instance, a video image or a
 * microscope frame, and BuildOverlays then fills the overlay from a primary result and an optional
 * secondary result taken at another scale. The secondary bitmap and tooltip grid are aligned to
 * the primary by matching glass centres and the ratio of microns per pixel. Line and circle
 * geometry is stored as fractions of the image width and height, converted from micron coordinates
 * about the glass centre with the y direction flipped. Instances persist either through
 * BinaryFormatter with a strict version check or through the BinaryReaderEx/BinaryWriterEx pair,
 * whose field order must match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Drawing;
using System.Globalization;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// Serializable in two ways: ISerializable stores named, versioned entries, while
    /// IFASTSerializable writes an ordered stream with no version; Image and Overlay are inherited
    /// from FCProImageBase.
    /// </summary>
    [Serializable]
    public class FCProImage : FCProImageBase, ISerializable, IFASTSerializable
    {
        /// <summary>
        /// Overlay colours: each feature draws in its own colour when it passes and in FailColor
        /// (red) when it fails, and Transparent has zero alpha.
        /// </summary>
        private static readonly Color CoreColor = Color.FromArgb(255, 255, 255);
        private static readonly Color CladdingColor = Color.FromArgb(255, 255, 0);
        private static readonly Color HoleRingColor = Color.FromArgb(0, 255, 0);
        private static readonly Color ScratchColor = Color.FromArgb(0, 255, 0);
        private static readonly Color FailColor = Color.FromArgb(255, 0, 0);
        private static readonly Color DirtColor = Color.FromArgb(0, 0, 255);
        private static readonly Color ChipColor = Color.FromArgb(255, 255, 0);
        private static readonly Color Transparent = Color.FromArgb(0, 255, 255, 255);

        /// <summary>
        /// The serialization constructor accepts only this exact version; both older and newer
        /// stored versions throw.
        /// </summary>
        public static readonly Version CurVersion = new Version("1.1");

        /// <summary>
        /// Written as the Version entry by GetObjectData; after deserialization it holds the stored
        /// value, which the checks force to equal CurVersion.
        /// </summary>
        private Version version = CurVersion;

        #region Ctors

        /// <summary>
        /// Chained constructors start from an empty ImageMetadata so they can set its properties
        /// directly.
        /// </summary>
        public FCProImage()
        {
            Metadata = new ImageMetadata();
        }

        public FCProImage(Image image)
            : this()
        {
            Image = image;
        }

        /// <summary>
        /// Makes a copy whose Image and overlay bitmaps are cloned while Metadata is shared by
        /// reference, so changing a metadata property on one instance shows on the other.
        /// source.Image must not be null, since it is cloned without a check.
        /// </summary>
        public FCProImage(FCProImage source)
            : this()
        {
            Metadata = source.Metadata;
            Image = source.Image.Clone();
            if (source.Overlay != null)
            {
                Overlay = new GraphicOverlay();
                // The new lists hold the same entries as the source lists; only the list objects
                // themselves are new.
                Overlay.Lines.AddRange(source.Overlay.Lines);
                Overlay.Circles.AddRange(source.Overlay.Circles);

                // Shallow copy only
                Overlay.FeatureInfoMap = source.Overlay.FeatureInfoMap;

                // Each bitmap goes through Clone instead of being shared, unlike FeatureInfoMap
                // above.
                foreach (Image bmp in source.Overlay.Bitmaps)
                    Overlay.Bitmaps.Add(bmp.Clone());
            }
        }

        /// <summary>
        /// The pixel buffer is copied into a new grayscale image, and dividing NMPerPixel by 1000
        /// turns the nanometre scale into microns per pixel. TimeStamp comes from the local clock
        /// at construction.
        /// </summary>
        public FCProImage(VideoImage src, MagnificationType magnification): this()
        {
            Image = CreateBitmap(src.Image, src.Width, src.Height);

            Metadata.MicronsPerPixel = src.NMPerPixel / 1000;
            Metadata.FiberCircle = new FiberCircle
            {
                XCenter = src.FiberCenterX / 10.0,
                YCenter = src.FiberCenterY / 10.0
            };

            Metadata.FocusQuality = src.FocusQuality;
            Metadata.TimeStamp = DateTime.Now;
            Metadata.Magnification = magnification;
            Metadata.FocusQuality = src.FocusQuality;
        }

        /// <summary>
        /// Metadata is the frame's own object, taken by reference; if frame.ImageBytes is null,
        /// Image ends up null.
        /// </summary>
        public FCProImage(MicroscopeFrameData frame)
        {
            Image = CreateBitmap(frame.ImageBytes, frame.Width, frame.Height);
            Metadata = frame.Metadata;
        }

        #endregion

        #region Properties and Methods

        /// <summary>
        /// Gets or sets the image metadata. Subclasses may override this property to provide non-default serialization behavior where
        /// needed.
        /// </summary>
        public virtual ImageMetadata Metadata { get; set; }

        /// <summary>
        /// Builds a GraphicOverlay object to go along with the main image.
        /// </summary>
        /// <param name="inspectionResult">An InspectionResult containing overlay info metadata</param>
        public void BuildOverlays(SingleInspectionResult inspectionResult)
        {
            BuildOverlays(inspectionResult, null);
        }

        /// <summary>
        /// Replaces any existing Overlay. Lines merge scratches from both results, circles come
        /// from the primary only, and the single bitmap and the info map are combined from both
        /// when the secondary result has raw data. primaryResult must be non-null with an Image,
        /// because the helpers read its size directly.
        /// </summary>
        public void BuildOverlays(SingleInspectionResult primaryResult, SingleInspectionResult secondaryResult)
        {
            Overlay = new GraphicOverlay();

            Overlay.Lines.AddRange(GetLineOverlays(primaryResult, secondaryResult));
            Overlay.Circles.AddRange(GetCircleOverlays(primaryResult));
            Overlay.Bitmaps.Add(GetBitmapOverlay(primaryResult, secondaryResult));
            Overlay.FeatureInfoMap = GetFeatureInfoMap(primaryResult, secondaryResult);
        }

        /// <summary>
        /// Converts each scratch endpoint from microns about the glass centre into image fractions:
        /// x = (xCenter + X / µmPerPx) / width, and y is subtracted to flip the direction. Example:
        /// centre 320 px, X1 = 10 µm, 0.5 µm/px and width 640 give (320 + 20) / 640 = 0.53125.
        /// Secondary scratches are placed with the primary result's centre and scale. With no
        /// primary raw result the list is empty.
        /// </summary>
        private static IList<LineOverlay> GetLineOverlays(SingleInspectionResult primaryResult, SingleInspectionResult secondaryResult)
        {
            List<LineOverlay> lineOverlays = new List<LineOverlay>();

            if (primaryResult.RawResult != null)
            {
                var scratches = primaryResult.RawResult.Features.Where(f => f is Scratch).Cast<Scratch>().ToList();
                if (secondaryResult != null && secondaryResult.RawResult != null)
                {
                    scratches.AddRange(secondaryResult.RawResult.Features.Where(f => f is Scratch).Cast<Scratch>());
                }

                double micronsPerPixel = primaryResult.Image.Metadata.MicronsPerPixel;

                double width = primaryResult.Image.Image.Width;
                double height = primaryResult.Image.Image.Height;

                double xCenter = primaryResult.RawResult.XGlassCenterPix;
                double yCenter = primaryResult.RawResult.YGlassCenterPix;

                foreach (Scratch scratch in scratches)
                {
                    // Flip the y-direction
                    LineOverlay line = new LineOverlay();
                    line.X1 = (xCenter + scratch.X1 / micronsPerPixel) / width;
                    line.X2 = (xCenter + scratch.X2 / micronsPerPixel) / width;
                    line.Y1 = (yCenter - scratch.Y1 / micronsPerPixel) / height;
                    line.Y2 = (yCenter - scratch.Y2 / micronsPerPixel) / height;

                    // Passing scratches draw in ScratchColor and failing ones in red, one pixel
                    // wide.
                    line.PenColor = scratch.Passes ? ScratchColor : FailColor;
                    line.PenWidthPx = 1;

                    StringBuilder desc = new StringBuilder();
                    if (scratch.ScratchType == ScratchType.Dark)
                    {
                        desc.AppendLine("Dark Scratch".Localize());
                    }
                    else
                    {
                        desc.AppendLine("Scratch".Localize());
                    }
                    // The localized label is used as a format string, so the number appears only
                    // where the translated text contains a {0} placeholder.
                    desc.AppendFormat("Length:".Localize(), scratch.Length.ToString("f1"));
                    desc.AppendLine();
                    // Width is shown with three decimals when it is at least 2 or in the
                    // scratch-artifact edition; below 2 a fixed text replaces the number.
                    if (scratch.Width >= 2 || FCProEnvironment.IsScratchArtifactEdition)
                    {
                        desc.AppendFormat("Width:".Localize(), scratch.Width.ToString("f3"));
                    }
                    else
                    {
                        desc.Append("Width: lt 2".Localize());
                    }
                    desc.AppendLine();

                    if (scratch.IntersectsCore)
                    {
                        desc.AppendFormat("Intersects Core: yes".Localize());
                    }
                    else
                    {
                        desc.AppendFormat("Intersects Core: no".Localize());
                    }
                    desc.AppendLine();
                    // The artifact edition writes an unlocalized Strength line, while other
                    // editions use the localized format; both round Quality to four significant
                    // figures in the current culture.
                    if (FCProEnvironment.IsScratchArtifactEdition)
                    {
                        desc.AppendFormat("Strength: {0}", MiscUtils.RoundToSigFigsString(scratch.Quality, 4, CultureInfo.CurrentCulture));
                    }
                    else
                    {
                        desc.AppendFormat("Strength:".Localize(), MiscUtils.RoundToSigFigsString(scratch.Quality, 4, CultureInfo.CurrentCulture));
                    }
                    // The description ends with the scratch label after a $ marker, plus a minus
                    // sign unless magnification is High; the defect tooltips use the same suffix
                    // scheme.
                    if (primaryResult.Image.Metadata.Magnification == MagnificationType.High)
                    {
                        desc.AppendFormat("${0}", scratch.Label);
                    }
                    else
                    {
                        desc.AppendFormat("$-{0}", scratch.Label);
                    }
                    line.Description = desc.ToString();
                    lineOverlays.Add(line);
                }
            }

            return lineOverlays;
        }

        /// <summary>
        /// Returns an empty list when there is no raw result. Otherwise it adds one circle per
        /// profile zone, then, except for ball and flat lenses, the core ring, the hole ring for
        /// the listed microscope types, and the cladding ring. Radii are normalized by width only:
        /// a 125 µm diameter at 0.5 µm/px on a 640 px wide image gives 0.5 * 125 / 0.5 / 640 ≈
        /// 0.0977 of the width.
        /// </summary>
        private static IList<CircleOverlay> GetCircleOverlays(SingleInspectionResult inspectionResult)
        {
            IList<CircleOverlay> circleOverlays = new List<CircleOverlay>();

            if (inspectionResult != null && inspectionResult.RawResult != null)
            {
                double micronsPerPixel = inspectionResult.Image.Metadata.MicronsPerPixel;
                double width = inspectionResult.Image.Image.Width;
                double height = inspectionResult.Image.Image.Height;

                // Centres are fractions of width and height, the same convention the line overlays
                // use.
                double xCenter = inspectionResult.RawResult.XGlassCenterPix / width;
                double yCenter = inspectionResult.RawResult.YGlassCenterPix / height;

                foreach (var z in inspectionResult.Profile.Criteria.Zones)
                {
                    CircleOverlay circle = new CircleOverlay();

                    circle.PenColor = z.OuterDiameterColor;
                    circle.Radius = 0.5 * z.OuterDiameter / micronsPerPixel / width;
                    circle.XCenter = xCenter;
                    circle.YCenter = yCenter;
                    // The zone tooltip is its name on one line and its outer diameter, to one
                    // decimal, on the next.
                    circle.Description = z.Name + "\n" +
                        MiscUtils.FormatAux("OuterDiameter".Localize(), z.OuterDiameter.ToString("f1"));
                    circleOverlays.Add(circle);
                }

                if (inspectionResult.Profile.FiberType != FiberType.BallLens && inspectionResult.Profile.FiberType != FiberType.FlatLens)
                {
                    CircleOverlay coreCircle = new CircleOverlay();

                    coreCircle.PenColor = CoreColor;
                    coreCircle.Radius = 0.5 * inspectionResult.Profile.CoreDiameter / micronsPerPixel / width;
                    coreCircle.XCenter = xCenter;
                    coreCircle.YCenter = yCenter;
                    coreCircle.Description = "Core Ring".Localize() + "\n" +
                        MiscUtils.FormatAux("Diameter:".Localize(), inspectionResult.Profile.CoreDiameter.ToString("f1"));
                    // Rings whose radius works out to zero or less, for example from a zero
                    // diameter in the profile, are left out; zone circles are added without this
                    // test.
                    if (coreCircle.Radius > 0)
                    {
                        circleOverlays.Add(coreCircle);
                    }

                    if (inspectionResult.Image != null && inspectionResult.Image.Metadata != null)
                    {
                        // The hole ring is drawn only for these microscope types; for others, the
                        // hole fields of the raw result are not used.
                        if (inspectionResult.Image.Metadata.MicroscopeType == MicroscopeType.FBP ||
                            inspectionResult.Image.Metadata.MicroscopeType == MicroscopeType.FV ||
                            inspectionResult.Image.Metadata.MicroscopeType == MicroscopeType.FV200X ||
                            inspectionResult.Image.Metadata.MicroscopeType == MicroscopeType.FV400XL ||
                            inspectionResult.Image.Metadata.MicroscopeType == MicroscopeType.FV80X)
                        {
                            CircleOverlay holeCircle = new CircleOverlay();
                            holeCircle.PenColor = HoleRingColor;
                            holeCircle.Radius = 0.5 * inspectionResult.RawResult.HoleDiameter / micronsPerPixel / width;
                            // The hole centre is an offset in microns from the glass centre,
                            // converted like the scratch points, with y subtracted.
                            holeCircle.XCenter = xCenter + inspectionResult.RawResult.XHoleCenter / micronsPerPixel / width;
                            holeCircle.YCenter = yCenter - inspectionResult.RawResult.YHoleCenter / micronsPerPixel / height;
                            holeCircle.Description = "Hole Ring".Localize() + "\n" +
                                MiscUtils.FormatAux("Diameter:".Localize(), inspectionResult.RawResult.HoleDiameter.ToString("f1"));
                            if (holeCircle.Radius > 0)
                            {
                                circleOverlays.Add(holeCircle);
                            }
                        }
                    }
                    CircleOverlay cladCircle = new CircleOverlay();
                    cladCircle.PenColor = CladdingColor;
                    cladCircle.Radius = 0.5 * inspectionResult.Profile.CladdingDiameter / micronsPerPixel / width;
                    cladCircle.XCenter = xCenter;
                    cladCircle.YCenter = yCenter;
                    cladCircle.Description = "Cladding Ring".Localize() + "\n" +
                        MiscUtils.FormatAux("Diameter:".Localize(), inspectionResult.Profile.CladdingDiameter.ToString("f1"));
                    if (cladCircle.Radius > 0)
                    {
                        circleOverlays.Add(cladCircle);
                    }
                }
            }

            return circleOverlays;
        }

        /// <summary>
        /// Builds the primary defect bitmap and, when both results have raw data, pastes the
        /// secondary bitmap onto it, scaled by the ratio of microns per pixel and shifted so the
        /// two glass centres coincide. Example: secondary 1.0 µm/px and primary 0.5 µm/px give
        /// scale 2; with centres of 160 px and 320 px the offset is 320 - 160 * 2 = 0, so the
        /// secondary centre lands at 320.
        /// </summary>
        private static Image GetBitmapOverlay(SingleInspectionResult primaryResult, SingleInspectionResult secondaryResult)
        {
            Image primaryOverlay = GetBitmapOverlay(primaryResult);
            if (secondaryResult != null && secondaryResult.RawResult != null && primaryResult != null && primaryResult.Image != null && primaryResult.RawResult != null)
            {
                Image secondaryOverlay = GetBitmapOverlay(secondaryResult);

                double scale = secondaryResult.Image.Metadata.MicronsPerPixel / primaryResult.Image.Metadata.MicronsPerPixel;
                float offsetX = (float)(primaryResult.RawResult.XGlassCenterPix - secondaryResult.RawResult.XGlassCenterPix * scale);
                float offsetY = (float)(primaryResult.RawResult.YGlassCenterPix - secondaryResult.RawResult.YGlassCenterPix * scale);
                float width = (float)(secondaryOverlay.Width * scale);
                float height = (float)(secondaryOverlay.Height * scale);

                primaryOverlay = GraphicsEngine.Current.Combine(primaryOverlay, secondaryOverlay, offsetX, offsetY, width, height);
            }

            return primaryOverlay;
        }

        /// <summary>
        /// Paints every feature-map pixel whose label belongs to a Defect: dirt in blue, other
        /// defects in ChipColor, failing ones in red; all other pixels stay as the new image holds
        /// them. ToDictionary throws if two features share a label, and featureMap, indexed [x, y],
        /// must cover the whole image.
        /// </summary>
        private static Image GetBitmapOverlay(SingleInspectionResult inspectionResult)
        {
            int width = inspectionResult.Image.Image.Width;
            int height = inspectionResult.Image.Image.Height;
            Image32BitColor image = new Image32BitColor(width, height);

            if (inspectionResult != null && inspectionResult.RawResult != null && inspectionResult.RawResult.FeatureMap != null)
            {
                var featureMap = inspectionResult.RawResult.FeatureMap;
                var labelMap = inspectionResult.RawResult.Features.ToDictionary(f => f.Label);

                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        int label = featureMap[i, j];

                        if (labelMap.ContainsKey(label))
                        {
                            Defect defect = labelMap[label] as Defect;
                            if (defect != null)
                            {
                                Color c = Transparent;
                                if (defect.DefectType == DefectType.Dirt)
                                {
                                    c = defect.Passes ? DirtColor : FailColor;
                                }
                                else
                                {
                                    c = defect.Passes ? ChipColor : FailColor;
                                }
                                image.SetPixel(i, j, c);
                            }
                        }
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Pairs the primary tooltip grid with an optional secondary one. The transform runs the
        /// other way from the bitmap combination: primary pixel x maps to x * ScaleTransform +
        /// ShiftTransformX in the secondary grid. Example: primary 0.5 µm/px and secondary 1.0
        /// µm/px give scale 0.5; centres 320 and 160 give shift 160 - 320 * 0.5 = 0, so primary
        /// pixel 320 maps to 160.
        /// </summary>
        private static FeatureInfoMap GetFeatureInfoMap(SingleInspectionResult primaryResult, SingleInspectionResult secondaryResult)
        {
            FeatureInfoMap featureInfo = new FeatureInfoMap();
            featureInfo = new FeatureInfoMap();
            featureInfo.PrimaryMap = GetFeatureInfoMap(primaryResult);
            if (secondaryResult != null && secondaryResult.RawResult != null && primaryResult != null && primaryResult.RawResult != null)
            {
                featureInfo.SecondaryMap = GetFeatureInfoMap(secondaryResult);

                featureInfo.ScaleTransform = primaryResult.Image.Metadata.MicronsPerPixel / secondaryResult.Image.Metadata.MicronsPerPixel;
                featureInfo.ShiftTransformX = secondaryResult.RawResult.XGlassCenterPix - primaryResult.RawResult.XGlassCenterPix * featureInfo.ScaleTransform;
                featureInfo.ShiftTransformY = secondaryResult.RawResult.YGlassCenterPix - primaryResult.RawResult.YGlassCenterPix * featureInfo.ScaleTransform;
            }
            return featureInfo;
        }

        /// <summary>
        /// Returns a width-by-height grid of tooltip strings indexed [x, y]. Pixels with an unknown
        /// label stay null, pixels whose feature is not a Defect get an empty string, and defect
        /// pixels get that defect's text.
        /// </summary>
        private static string[,] GetFeatureInfoMap(SingleInspectionResult inspectionResult)
        {
            int width = inspectionResult.Image.Image.Width;
            int height = inspectionResult.Image.Image.Height;
            string[,] featureResults = new string[width, height];

            // Keyed by label, so each defect's text is built once and every pixel of that defect
            // shares the same string.
            Dictionary<int, string> descCache = new Dictionary<int, string>();

            if (inspectionResult != null && inspectionResult.RawResult != null && inspectionResult.RawResult.FeatureMap != null)
            {
                var featureMap = inspectionResult.RawResult.FeatureMap;
                var labelMap = inspectionResult.RawResult.Features.ToDictionary(f => f.Label);

                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        int label = featureMap[i, j];

                        if (labelMap.ContainsKey(label))
                        {
                            Defect defect = labelMap[label] as Defect;
                            StringBuilder desc = new StringBuilder();
                            string value = string.Empty;

                            if (defect != null)
                            {

                                if (!descCache.ContainsKey(label))
                                {
                                    // Dirt lists diameter and area; every other defect type is
                                    // described as a pit or chip with diameter, maximum radial
                                    // extent and area.
                                    if (defect.DefectType == DefectType.Dirt)
                                    {
                                        desc.AppendLine("ImageToolTips/Contamination".Localize());
                                        desc.AppendFormat("Diameter:".Localize(), defect.Diameter.ToString("f1"));
                                        desc.AppendLine();
                                        desc.AppendFormat("Area:".Localize(), defect.Area.ToString("f1"));
                                    }
                                    else
                                    {
                                        desc.AppendLine("Pit/Chip".Localize());
                                        desc.AppendFormat("Diameter:".Localize(), defect.Diameter.ToString("f1"));
                                        desc.AppendLine();
                                        desc.AppendFormat("Radial Extent:".Localize(), defect.MaxRadialExtent.ToString("f1"));
                                        desc.AppendLine();
                                        desc.AppendFormat("Area:".Localize(), defect.Area.ToString("f1"));
                                    }
                                    if (inspectionResult.Image.Metadata.Magnification == MagnificationType.High)
                                    {
                                        desc.AppendFormat("${0}", label);
                                    }
                                    else
                                    {
                                        desc.AppendFormat("$-{0}", label);
                                    }
                                    descCache[label] = desc.ToString();
                                }
                                value = descCache[label];
                            }

                            featureResults[i, j] = value;
                        }
                    }
                }
            }

            return featureResults;
        }

        /// <summary>
        /// Reads two bytes per pixel, so featureMap needs at least 2 * width * height bytes.
        /// </summary>
        public static FCProImage BuildFeatureMapDebugImage(byte[] featureMap, int width, int height)
        {
            return BuildFeatureMapDebugImage(To2DShortArray(featureMap, width, height));
        }

        /// <summary>
        /// Each int is cast to short, so values outside the short range wrap; for example, 70000
        /// becomes 4464.
        /// </summary>
        public static FCProImage BuildFeatureMapDebugImage(int[] featureMap, int width, int height)
        {
            return BuildFeatureMapDebugImage(To2DShortArray(featureMap, width, height));
        }

        /// <summary>
        /// Builds a debug view: a white grayscale image, an overlay with each non-zero label pixel
        /// painted opaque black, and an info map that holds each such pixel's label as text. Label
        /// 0 counts as background and stays unmarked.
        /// </summary>
        public static FCProImage BuildFeatureMapDebugImage(short[,] featureMap)
        {
            int width = featureMap.GetLength(0);
            int height = featureMap.GetLength(1);

            // Every pixel starts at 255, the brightest 8-bit grayscale value.
            var pixelData = new byte[width * height];
            for (int i = 0; i < pixelData.Length; i++)
            {
                pixelData[i] = 255;
            }
            Image8BitGrayscale image = new Image8BitGrayscale(width, height, pixelData);
            Image32BitColor overlay = new Image32BitColor(width, height);
            string[,] results = new string[width, height];

            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    short label = featureMap[x, y];
                    if (label != 0)
                    {
                        overlay.SetPixel(x, y, Color.FromArgb(255, 0, 0, 0));
                        results[x, y] = label.ToString();
                    }
                }
            }

            return new FCProImage { 
                    Image = image,
                    Overlay = new GraphicOverlay
                    {
                        Bitmaps = { overlay },
                        FeatureInfoMap = new FeatureInfoMap
                        {
                            PrimaryMap = results
                        }
                    }
                };
        }

        /// <summary>
        /// Pixels are read row by row: index advances 2 bytes per x, and a full row is read before
        /// y increases. BitConverter reads in the machine's byte order, and it throws if src runs
        /// out.
        /// </summary>
        private static short[,] To2DShortArray(byte[] src, int width, int height)
        {
            short[,] features = new short[width, height];

            int index = 0;
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    short label = BitConverter.ToInt16(src, index);
                    features[i, j] = label;
                    index += 2;
                }
            }

            return features;
        }

        /// <summary>
        /// Uses the same row-by-row layout with one int per pixel; in the default unchecked
        /// context, the cast keeps only the low 16 bits.
        /// </summary>
        private static short[,] To2DShortArray(int[] src, int width, int height)
        {
            short[,] features = new short[width, height];

            int index = 0;
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    features[i, j] = (short)src[index];
                    index++;
                }
            }

            return features;
        }

        /// <summary>
        /// Writes the object through GetObjectData, so the file carries the Version entry that is
        /// checked when it is read back.
        /// </summary>
        public static void SerializeToFile(FCProImage image, string filePath)
        {
            using (FileStream fs = File.Create(filePath))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(fs, image);
            }
        }

        /// <summary>
        /// The MappedSerializationBinder decides which types the stored type names resolve to. The
        /// result is null when the root object is not an FCProImage, and a missing file makes
        /// File.Open throw.
        /// </summary>
        public static FCProImage DeserializeFromFile(string filePath)
        {
            FCProImage inspectionResult = null;
            using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new MappedSerializationBinder();
                inspectionResult = bf.Deserialize(fs) as FCProImage;
            }
            return inspectionResult;
        }

        /// <summary>
        /// Converts only a 32-bit colour image, through the current graphics engine; any other
        /// image type, or a null Image, is left unchanged.
        /// </summary>
        public void ConvertTo8bppIndexed()
        {
            if (Image != null)
            {
                if (Image is Image32BitColor)
                {
                    Image = GraphicsEngine.Current.ToGrayscale((Image32BitColor)Image);
                }
            }
        }

        /// <summary>
        /// Returns null for null bytes. Otherwise it copies exactly as many bytes as the new
        /// image's Data buffer holds, from the start of bytes, so a shorter array makes Array.Copy
        /// throw and extra bytes are ignored.
        /// </summary>
        public static Image CreateBitmap(byte[] bytes, int width, int height)
        {
            Image8BitGrayscale returnValue = null;

            if (bytes != null)
            {
                returnValue = new Image8BitGrayscale(width, height);
                System.Array.Copy(bytes, returnValue.Data, returnValue.Data.Length);
            }

            return returnValue;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Reads back the four entries written by GetObjectData under the same key names. The
        /// stored version must equal CurVersion exactly: newer data throws
        /// IncompatibleFormatVersionException and older data throws NotSupportedException.
        /// </summary>
        protected FCProImage(SerializationInfo info, StreamingContext context)
        {
            version = info.GetValue("Version", typeof(Version)) as Version;
            if (version > CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(FCProImage), CurVersion, version);
            }
            else if (version < CurVersion)
            {
                throw new NotSupportedException();
            }

            Image = info.GetValue("Image", typeof(Image)) as Image;
            Overlay = info.GetValue("Overlay", typeof(GraphicOverlay)) as GraphicOverlay;
            Metadata = info.GetValue("Metadata", typeof(ImageMetadata)) as ImageMetadata;
        }

        /// <summary>
        /// Key names must match those read by the serialization constructor; the version written is
        /// this instance's version field.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            info.AddValue("Image", Image);
            info.AddValue("Overlay", Overlay);
            info.AddValue("Metadata", Metadata);
        }

        /// <summary>
        /// Reads the fields in the order Image, Overlay, Metadata, which must stay in step with
        /// FASTSerialize; this format stores no version, so the version field keeps CurVersion.
        /// </summary>
        public FCProImage(BinaryReaderEx reader)
        {
            Image = reader.ReadImage();
            Overlay = reader.ReadSerializable<GraphicOverlay>();
            Metadata = reader.ReadSerializable<ImageMetadata>();
        }

        /// <summary>
        /// Writes in the same order that the BinaryReaderEx constructor reads.
        /// </summary>
        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(Image);
            writer.Write(Overlay);
            writer.Write(Metadata);
        }

        #endregion
    }
}
