
namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{  
   /// <summary>
   /// A subclass of RelativeFiberLocation for when the assembly itself (not the instrument)
   /// will be doing the analysis.  The key difference (and purpose) of this class is only
   /// to set the inner and outer locations (center and radius) from the outset.  And 
   /// since this "child" class is "Relative", it works naturally with the rest of the "machinery".
   /// </summary>
   class AbsoluteFiberLocation : RelativeFiberLocation
   {
      public AbsoluteFiberLocation(double centerX, double centerY, double radiusUM, int width, int height, double umPerPixel) : 
         base(centerX, centerY, radiusUM, 0.0, 0.0, width, height, umPerPixel)
      { }
   }
}
