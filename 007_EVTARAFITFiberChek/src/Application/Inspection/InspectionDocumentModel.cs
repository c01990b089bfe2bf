/*
 * Wraps a CombinedInspectionResult in a FiberInspection for the base end face view. The starting
 * magnification, overlays and scratch view come from ISelections when given, else
 * DocumentModelState.Default. Later changes of those three settings are written back to the
 * selections by a handler on this model's own PropertyChanged. Parameter commands set each setting
 * directly, and explicit interface members expose the nullable base properties as plain bools.
 */
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	/// <summary>
	/// The end face view of an inspection result (a test just run, or one read from a file), starting with the
	/// magnification, overlays and scratch view the selections prefer and keeping the user's changes there.
	/// </summary>
	public class InspectionDocumentModel : EndfaceDocumentModel, IInspectionDocumentModel
	{
		#region Constructors

		/// <summary>
		/// A null result gives a model with no source, so every image property is empty.
		/// </summary>
		public InspectionDocumentModel(CombinedInspectionResult result, ILoggerFactory loggerFactory, ISelections selectionSettings)
			: base(result != null ? new FiberInspection(result) : null, selectionSettings != null
				? new DocumentModelState(selectionSettings.PreferredInspectedMag, selectionSettings.ShowOverlays, selectionSettings.ShowScratchView)
				: DocumentModelState.Default)
		{
			SourceInspectionResult = result;
			_selectionSettings = selectionSettings;
			// Falls back to LoggingService when no factory is given, which is the path the file
			// constructor takes.
			var cmdLogger = (loggerFactory != null) ? loggerFactory.CreateLogger("InspectionDocumentModel.Command")
				: LoggingService.GetLogger("InspectionDocumentModel.Command");
			SetMagnification = new CATActionCommand<MagnificationType>(this, "SetMagnification", m => Magnification = m, cmdLogger);
			SetShowOverlays = new CATActionCommand<bool>(this, "SetShowOverlays", b => ShowOverlays = b, cmdLogger);
			SetShowScratchView = new CATActionCommand<bool>(this, "SetShowScratchView", b => ShowScratchView = b, cmdLogger);
			// Subscribed after the base constructor has set Source, so the notifications raised
			// while loading are not written back to the selections.
			PropertyChanged += (s, e) => KeepSelection(e.PropertyName);
		}

		public InspectionDocumentModel(CombinedInspectionResult result, ILoggerFactory loggerFactory)
			: this(result, loggerFactory, null)
		{
		}

		/// <summary>
		/// The inspection result saved in an image file (or in the group of [lowmag]/[highmag] images it belongs to).
		/// </summary>
		public InspectionDocumentModel(string filePath)
			: this(LoadFromPngFile(filePath), null)
		{
		}

		/// <summary>
		/// The type passed by ref starts as LowMag; whatever the loader leaves in it is not used
		/// here.
		/// </summary>
		private static CombinedInspectionResult LoadFromPngFile(string filePath)
		{
			var type = CombinedInspectionResult.SerializationType.LowMag;
			return CombinedInspectionResult.LoadFromPngFile(filePath, ref type);
		}

		#endregion

		private void KeepSelection(string propertyName)
		{
			if (_selectionSettings == null)
				return;
			switch (propertyName) {
				case "Magnification":
					// Saves the magnification actually shown. If High was requested but only the
					// low image exists, Low becomes the preference whenever this notification
					// fires.
					if (Magnification.HasValue)
						_selectionSettings.PreferredInspectedMag = Magnification.Value;
					break;
				case "ShowOverlays":
					// "== true" turns the nullable into a bool, with null counting as false.
					_selectionSettings.ShowOverlays = ShowOverlays == true;
					break;
				case "ShowScratchView":
					_selectionSettings.ShowScratchView = ShowScratchView == true;
					break;
			}
		}

		#region IInspectionDocumentModel

		public CombinedInspectionResult SourceInspectionResult { get; private set; }

		MagnificationType? IInspectionDocumentModel.SelectedMagnification {
			get { return Magnification; }
			set { Magnification = value; }
		}

		bool IInspectionDocumentModel.ShowOverlays {
			// Null counts as false here, matching KeepSelection.
			get { return ShowOverlays == true; }
			set { ShowOverlays = value; }
		}

		bool IInspectionDocumentModel.ShowScratchView {
			get { return ShowScratchView == true; }
			set { ShowScratchView = value; }
		}

		public ICATCommand<MagnificationType> SetMagnification { get; private set; }

		public ICATCommand<bool> SetShowOverlays { get; private set; }

		public ICATCommand<bool> SetShowScratchView { get; private set; }

		#endregion

		private ISelections _selectionSettings;
	}
}
