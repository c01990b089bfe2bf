/*
 * Declares the native entry points of ImageEngine.dll used for image analysis. NewProcContext
 * returns a UInt32 handle, and most other calls take that handle as their first argument.
 * ReleaseProcContext takes the handle back. EnhanceImageContrast is the one call that works
 * without a handle. Results come back through out structures or through caller-allocated Int32 or
 * Feature arrays marked [In, Out], so callers must size those buffers before each call.
 */
using System;
using System.Runtime.InteropServices;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Graphix;


namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
	/// <summary>
	/// PInvoke to the evaluation engine.
	/// </summary>
    public class CLibEvaluationAPI
    {
        /// <summary>
        /// A bare file name, so the native loader's usual search rules decide which ImageEngine.dll
        /// gets loaded.
        /// </summary>
        private const string ImageEngineLocation = "ImageEngine.dll";

        /// <summary>
        /// Create a new processing contest for analysis.
        /// </summary>
        /// <param name="maxImagePixels">Maximum image pixels for processing context configuration.</param>
        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern UInt32 NewProcContext(Int32 maxImagePixels);
        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 ReleaseProcContext(UInt32 handle);
        /// <summary>
        /// Takes no context handle. Its caller here, CLibSupport.EnhanceImageContrast, passes a
        /// 256-entry table built by ContrastLUT along with its own source and destination buffers.
        /// </summary>
        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 EnhanceImageContrast(UInt32 width, UInt32 height,
          byte[] lookupTable, byte[] srcImageData, byte[] dstImageData);
        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 LoadInputImage(UInt32 handle, [In]ref IMAGE pImageHeader, byte[] ImageData);
        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 FindHole(UInt32 handle, ANALYSIS_CONTROL Control, out ANALYSIS_RESULTS Results);
        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 AnalyzeFiber(UInt32 handle, ANALYSIS_CONTROL Control, out ANALYSIS_RESULTS Results, [In, Out]Int32[] FeatureMap);
        [DllImport(ImageEngineLocation, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 GetFeatureList(UInt32 handle, Int32 maxNumFeatures, [In, Out]EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature[] FeatureList);       
        /// <summary>
        /// This declaration and the ones after it name no calling convention, so the platform
        /// default applies rather than Cdecl.
        /// </summary>
        [DllImport(ImageEngineLocation, CharSet = CharSet.Ansi)]
        public static extern Int32 HoughImage(UInt32 handle, ANALYSIS_CONTROL Control, 
          [In, Out]Int32[] pHoughImage, Int32 HoughDir);
        [DllImport(ImageEngineLocation, CharSet = CharSet.Ansi)] 
        public static extern Int32 ShowAnalysisImage(UInt32 handle, ANALYSIS_CONTROL Control, Int32 Index, 
           [In, Out]Int32[] pImage);
        [DllImport(ImageEngineLocation, CharSet = CharSet.Ansi)]
        public static extern Int32 FindScratchImage(UInt32 handle, ANALYSIS_CONTROL Control, out ANALYSIS_RESULTS Results, 
          [In, Out]Int32[] pScratchImage, Int32 ScratchIndex);
        [DllImport(ImageEngineLocation, CharSet = CharSet.Ansi)]
        public static extern Int32 ThinnedStrengthImage(UInt32 handle, ANALYSIS_CONTROL Control, [In, Out]Int32[] pImage);
        [DllImport(ImageEngineLocation, CharSet = CharSet.Ansi)]
        public static extern Int32 FeatureMap2Image(UInt32 handle, ANALYSIS_CONTROL Control, [In, Out]Int32[] pImage);
        [DllImport(ImageEngineLocation, CharSet = CharSet.Ansi)]
        public static extern Int32 GetProcBuffer(UInt32 handle, Int32 index, [In, Out]Int32[] pImage);
        [DllImport(ImageEngineLocation, CharSet = CharSet.Ansi)]
        public static extern Int32 GetScratchImageBuffer(UInt32 handle, Int32 index, [In, Out]Int32[] pImage);
    }
 }
