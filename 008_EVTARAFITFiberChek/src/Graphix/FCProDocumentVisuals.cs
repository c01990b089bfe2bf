/*
 * Holds a magnification value, a test result and four image slots, one per magnification. Setters
 * are internal, so code outside this assembly can only read them. HasMagnification and the Has
 * properties report whether a slot is non-null.
 */
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Inspection;


namespace EVTARA.FIT.FiberChek.Graphix
{
   public class FCProDocumentVisuals
   {
      #region Constructor

      public FCProDocumentVisuals()
      { }

      #endregion

      #region Public Properties

      /// <summary>
      /// Stored apart from the images; nothing here checks it against which slots are filled.
      /// </summary>
      public DocumentMagType Magnification { get; internal set; }

      public TestResult TestResult { get; internal set; }

      public FCProImage UndefinedMagImage { get; internal set; }

      public FCProImage LowMagImage { get; internal set; }

      public FCProImage HighMagImage { get; internal set; }

      public FCProImage HighMagScratchImage { get; internal set; }

      #endregion

      #region Public Methods

      public bool HasLowMagImage
      {
         get
         {
            return LowMagImage != null;
         }
      }

      public bool HasHighMagImage
      {
         get
         {
            return HighMagImage != null;
         }
      }

      public bool HasHighMagScratchImage
      {
         get
         {
            return HighMagScratchImage != null;
         }
      }

      /// <summary>
      /// Each magnification checks only its own slot. Undefined and any unlisted value return
      /// false, even when UndefinedMagImage is set. Example: HighScratchView with only HighMagImage
      /// set returns false.
      /// </summary>
      public bool HasMagnification(DocumentMagType mag)
      {
         switch (mag)
         {
            case DocumentMagType.Low:
               return HasLowMagImage;
            case DocumentMagType.High:
               return HasHighMagImage;
            case DocumentMagType.HighScratchView:
               return HasHighMagScratchImage;
            case DocumentMagType.Undefined:
            default:
               return false;
         }
      }
      
      #endregion
   }
}
