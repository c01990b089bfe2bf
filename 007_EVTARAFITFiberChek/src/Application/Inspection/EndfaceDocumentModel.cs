/*
 * Turns an end face measurement into the image the inspected view shows, along with that image's
 * focus metrics. Setting Source casts it to an IFiberImage. Any change of that image, of the
 * requested magnification or of the scratch view flag runs OnSelectedImageChanged, which announces
 * Magnification and SelectedImage and then raises NewFocusMetrics for the image now selected. The
 * requested magnification is stored apart from the shown one: SelectedMagnification falls back to
 * whichever image the fiber actually has. Three toggle commands flip these settings, and two of
 * them are enabled only while the images they need exist.
 */
using System;
using System.ComponentModel;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	/// <summary>
	/// What the inspected view shows of a measured end face: the low or high magnification image (or the high one's
	/// scratch view), with or without overlays, and the focus of the image shown.
	/// </summary>
	public class EndfaceDocumentModel : IEndfaceDocumentModel
	{
		#region Constructors

		public EndfaceDocumentModel()
			: this(null, DocumentModelState.Default)
		{
		}

		public EndfaceDocumentModel(IEndfaceMeasurement source, DocumentModelState state)
		{
			// The starting state is stored before Source is assigned, so the first
			// OnSelectedImageChanged already sees the starting magnification and scratch view
			// flag.
			_magnification = state.Magnification;
			_showOverlays = state.ShowOverlays;
			_showScratchView = state.ShowScratchView;
			// Flips from the shown magnification, not the stored request. Since the command is
			// enabled only when both images exist, each press changes the image shown.
			_toggleMagnificationCmd = new CATActionCommand(this, "ToggleMagnification",
				() => Magnification = (SelectedMagnification == MagnificationType.High) ? MagnificationType.Low : MagnificationType.High);
			// The getter returns the bool field and is never null, so "!= true" simply inverts it.
			_toggleShowOverlaysCmd = new CATActionCommand(this, "ToggleShowOverlays", () => ShowOverlays = ShowOverlays != true);
			_toggleShowScratchViewCmd = new CATActionCommand(this, "ToggleShowScratchView", () => ShowScratchView = ShowScratchView != true);
			// CurrentFiberImage announces HasHighMagImage and HasLowMagImage together, so this one
			// trigger is enough to re-evaluate a condition that needs both.
			ConfigureCommand(_toggleMagnificationCmd, () => HasLowMagImage && HasHighMagImage, "HasHighMagImage");
			ConfigureCommand(_toggleShowScratchViewCmd, () => HasScratchViewImage, "HasScratchViewImage");
			Source = source;
		}

		/// <summary>
		/// Wraps canExecute in a PropertyEvaluator tied to this model's trigger property and
		/// installs it as the command's CanExecute strategy.
		/// </summary>
		private void ConfigureCommand(CATActionCommand command, Func<bool> canExecute, string trigger)
		{
			var evaluator = new PropertyEvaluator<bool>(canExecute);
			evaluator.AddPropertyTrigger(this, trigger);
			command.ConfigureCanExecuteStrategy(evaluator);
		}

		#endregion

		#region Source

		public IEndfaceMeasurement Source
		{
			get { return _source; }
			protected set {
				// Compares by reference; assigning the same measurement again raises nothing.
				if (_source != value) {
					_source = value;
					NotifyPropertyChanged("Source");
					OnSourceChanged();
				}
			}
		}

		/// <summary>
		/// The base shows the source itself when it is an IFiberImage, else null, which empties
		/// every image property and makes SelectedImage null.
		/// </summary>
		protected virtual void OnSourceChanged()
		{
			CurrentFiberImage = _source as IFiberImage;
		}

		public IFiberImage CurrentFiberImage
		{
			get { return _currentFiberImage; }
			protected set {
				if (_currentFiberImage != value) {
					_currentFiberImage = value;
					// The Has* flags depend only on the current image, so they are announced here
					// and nowhere else.
					NotifyPropertyChanged("CurrentFiberImage");
					NotifyPropertyChanged("HasLowMagImage");
					NotifyPropertyChanged("HasHighMagImage");
					NotifyPropertyChanged("HasScratchViewImage");
					OnSelectedImageChanged();
				}
			}
		}

		#endregion

		#region Images

		public bool HasLowMagImage {
			get { return _currentFiberImage != null && _currentFiberImage.LowMagImage != null; }
		}

		public bool HasHighMagImage {
			get { return _currentFiberImage != null && _currentFiberImage.HighMagImage != null; }
		}

		public bool HasScratchViewImage {
			get { return ScratchViewImage != null; }
		}

		/// <summary>
		/// Only an IFiberInspection carries a scratch image; any other fiber image yields null.
		/// </summary>
		private FCProImage ScratchViewImage {
			get {
				var inspection = _currentFiberImage as IFiberInspection;
				return inspection != null ? inspection.HighMagScratchImage : null;
			}
		}

		/// <summary>
		/// The magnification shown: the one asked for when the fiber has its image, else the one it has.
		/// </summary>
		protected MagnificationType? SelectedMagnification {
			get {
				if (_currentFiberImage == null)
					return null;
				// Any request other than Low is treated as High. For example, a request of Low
				// with only a high image gives !false && true, so High is shown. A request of High
				// with no high image gives Low.
				bool high = (_magnification != MagnificationType.Low) ? HasHighMagImage : !HasLowMagImage && HasHighMagImage;
				return high ? MagnificationType.High : MagnificationType.Low;
			}
		}

		public FCProImageBase SelectedImage {
			get {
				switch (SelectedMagnification) {
					case MagnificationType.High:
						// The scratch view replaces the high image only when the flag is on and a
						// scratch image exists.
						return (_showScratchView == true && HasScratchViewImage) ? ScratchViewImage : _currentFiberImage.HighMagImage;
					case MagnificationType.Low:
						// When the fiber has no low image, UnknownImage is shown in its place.
						return _currentFiberImage.LowMagImage ?? _currentFiberImage.UnknownImage;
					// Null SelectedMagnification means there is no current fiber image.
					default:
						return null;
				}
			}
		}

		/// <summary>
		/// The getter returns the shown magnification, while the setter stores the requested one.
		/// So after setting High, the getter still returns Low when no high image exists.
		/// </summary>
		public MagnificationType? Magnification {
			get { return SelectedMagnification; }
			set {
				// A null value is ignored. The "Magnification" notification comes from
				// OnSelectedImageChanged.
				if (value.HasValue && _magnification != value.Value) {
					_magnification = value.Value;
					OnSelectedImageChanged();
				}
			}
		}

		public bool? ShowOverlays {
			get { return _showOverlays; }
			set {
				// Overlays do not change the selected image, so unlike the other setters this one
				// skips OnSelectedImageChanged.
				if (value.HasValue && _showOverlays != value.Value) {
					_showOverlays = value.Value;
					NotifyPropertyChanged("ShowOverlays");
				}
			}
		}

		public bool? ShowScratchView {
			get { return _showScratchView; }
			set {
				if (value.HasValue && _showScratchView != value.Value) {
					_showScratchView = value.Value;
					NotifyPropertyChanged("ShowScratchView");
					OnSelectedImageChanged();
				}
			}
		}

		public ICATCommand ToggleMagnification {
			get { return _toggleMagnificationCmd; }
		}

		public ICATCommand ToggleShowOverlays {
			get { return _toggleShowOverlaysCmd; }
		}

		public ICATCommand ToggleShowScratchView {
			get { return _toggleShowScratchViewCmd; }
		}

		/// <summary>
		/// Property notifications go out first, so NewFocusMetrics handlers read the same
		/// SelectedImage that the figures describe.
		/// </summary>
		protected virtual void OnSelectedImageChanged()
		{
			NotifyPropertyChanged("Magnification");
			NotifyPropertyChanged("SelectedImage");
			var handler = NewFocusMetrics;
			if (handler != null)
				handler(this, new FocusMetricsEventArgs(CurrentFocusQuality, CurrentFocusQualityMax, CurrentFocusRegion));
		}

		#endregion

		#region IFocusMetricsSource

		public event EventHandler<FocusMetricsEventArgs> NewFocusMetrics;

		private ImageMetadata SelectedMetadata {
			get {
				var image = SelectedImage as FCProImage;
				return image != null ? image.Metadata : null;
			}
		}

		public double CurrentFocusQuality {
			// Returns 0 when the selected image is null or not an FCProImage.
			get { return SelectedMetadata != null ? SelectedMetadata.FocusQuality : 0; }
		}

		/// <summary>
		/// An image's focus quality is a fraction of the best.
		/// </summary>
		public double CurrentFocusQualityMax {
			// Dividing CurrentFocusQuality by this 1.0 gives the fraction handlers compare
			// against.
			get { return 1.0; }
		}

		public FocusRegion CurrentFocusRegion {
			get { return SelectedMetadata != null ? SelectedMetadata.FocusRegion : FocusRegion.NONE; }
		}

		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#region Private members

		private IEndfaceMeasurement _source;
		private IFiberImage _currentFiberImage;
		private MagnificationType _magnification;
		private bool _showOverlays;
		private bool _showScratchView;
		private CATActionCommand _toggleMagnificationCmd;
		private CATActionCommand _toggleShowOverlaysCmd;
		private CATActionCommand _toggleShowScratchViewCmd;

		#endregion
	}
}
