/*
 * Shows a fiber endface inspection image inside a pass/fail colored border, with a focus bar and a
 * busy overlay. When the shown document is also a connector document, it adds pan and next-fail
 * arrows plus a grid of ribbon fiber cells. EndfaceDocumentView holds either an inspection
 * document or an endface document, and never both non-null at once. It listens to the model's
 * PropertyChanged events to refresh buttons, border color, busy state and focus-bar visibility,
 * moving that work to the UI thread. Button taps and grid selections write the model's
 * CurrentIndex through ThreadPoolHelper.Enqueue, and the model's CurrentIndex notification then
 * flows back into both this view and RibbonConnectorGrid. NextFailButton draws a polygon chosen by
 * direction, and RibbonConnectorGrid flattens a two-dimensional cell array into a GridView.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using EVTARA.FIT.FiberChek.Mobile.UI;
using Rectangle = System.Drawing.Rectangle;


namespace EVTARA.FIT.FiberChek.Mobile.FiberView
{
    /// <summary>
    /// Represents a DocumentView for an endface (inspection) document.
    /// </summary>
    public class EndfaceDocumentView : FrameLayout
    {
        #region Constructor / Init

        /// <summary>
        /// Initializes a new instance of the <see cref="EndfaceDocumentView"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public EndfaceDocumentView( Context context )
            : base( context )
        {
            Initialize( null );
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EndfaceDocumentView"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">The attrs.</param>
        public EndfaceDocumentView( Context context, IAttributeSet attrs )
            : base( context, attrs )
        {
            Initialize( attrs );
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EndfaceDocumentView"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">The attrs.</param>
        /// <param name="defStyle">The def style.</param>
        public EndfaceDocumentView( Context context, IAttributeSet attrs, int defStyle )
            : base( context, attrs, defStyle )
        {
            Initialize( attrs );
        }

        /// <summary>
        /// Initializes the specified attrs.
        /// </summary>
        /// <param name="attrs">The attrs.</param>
        void Initialize( IAttributeSet attrs )
        {
            // _isPhone comes from a boolean resource, so phone or tablet behavior is picked by
            // resource qualifiers and stays fixed for the life of the view; OnLayout and
            // UpdateShowOverlays both branch on it.
            _isPhone = Context.Resources.GetBoolean( Resource.Boolean.is_phone_screen );

            _imageView = new FCProImageView( Context );
            // Listening for ImageAspectRatio lets OnLayout recompute the single-image frame
            // whenever the image reports a new ratio.
            _imageView.PropertyChanged += new PropertyChangedEventHandler( imageView_PropertyChanged );

            _imageViewCropper = new ManualLayout( Context );
            // The image view and the border view are children of the cropper, so their frames in
            // OnLayout are relative to the cropper, not to this view; the border is added second
            // and draws over the image.
            _imageViewCropper.AddView( _imageView );

            _colorBorderView = new FrameLayout( Context );
            // The foreground keeps the unknown-state drawable for good; the PassFailResult setter
            // only swaps the Background.
            _colorBorderView.Foreground = Context.Resources.GetDrawable( Resource.Drawable.PassFailUnknown );
            _imageViewCropper.AddView( _colorBorderView );

            // FrameLayout draws later children above earlier ones, so the focus bar, busy overlay,
            // buttons and ribbon grid added after this line all sit over the image.
            AddView( _imageViewCropper );

            _focusBar = new FocusBar( Context );
            AddView( _focusBar );

            _busyOverlay = new BusyOverlay( Context );
            // Starts hidden; UpdateBusyOverlay shows it only while a connector document reports
            // IsLoading.
            _busyOverlay.Visibility = ViewStates.Invisible;
            AddView( _busyOverlay );

            _panLeftBtn = new ArrowButton( Context );
            _panLeftBtn.Click += new EventHandler( panLeftBtn_Tapped );
            AddView( _panLeftBtn );

            _panRightBtn = new ArrowButton( Context );
            _panRightBtn.Direction = ArrowDirection.Right;
            _panRightBtn.Click += new EventHandler( panRightBtn_Tapped );
            AddView( _panRightBtn );

            _prevFailBtn = new NextFailButton( Context );
            _prevFailBtn.Click += new EventHandler( prevFailBtn_Tapped );
            AddView( _prevFailBtn );

            _nextFailBtn = new NextFailButton( Context );
            _nextFailBtn.Direction = ArrowDirection.Right;
            _nextFailBtn.Click += new EventHandler( nextFailBtn_Tapped );
            AddView( _nextFailBtn );

            _ribbonGrid = new RibbonConnectorGrid( Context );
            AddView( _ribbonGrid );
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the current document being displayed in this view.
        /// </summary>
        public IInspectionDocumentModel CurrentDocument
        {
            get { return _currentDocument; }
            set
            {
                // The reference check keeps a repeated assignment from re-subscribing.
                // Unsubscribing the old document first stops a document that is no longer shown
                // from driving this view.
                if ( _currentDocument != value )
                {
                    var npc = _currentDocument as INotifyPropertyChanged;
                    if ( npc != null )
                    {
                        // Removing a freshly created delegate works because delegates compare
                        // equal when they target the same method on the same instance.
                        npc.PropertyChanged -= new PropertyChangedEventHandler( docModel_PropertyChanged );
                    }

                    _currentDocument = value;

                    npc = _currentDocument as INotifyPropertyChanged;
                    if ( npc != null )
                    {
                        npc.PropertyChanged += new PropertyChangedEventHandler( docModel_PropertyChanged );
                    }

                    // Only a non-null assignment clears the other document. The endface setter
                    // then sees null and does not clear back, so the mutual reset stops after one
                    // step. This runs after the field is assigned on the line above, and assigning
                    // null here leaves the endface document untouched.
                    if ( value != null )
                        CurrentEndfaceDocument = null;

                    _imageView.CurrentDocument = value;
                    // The border falls back to the unknown state when any link in the document →
                    // SourceInspectionResult → CombinedEvaluation chain is missing; otherwise
                    // PassesAll picks the pass or fail border.
                    if ( _currentDocument == null ||
                         _currentDocument.SourceInspectionResult == null ||
                         _currentDocument.SourceInspectionResult.CombinedEvaluation == null )
                    {
                        PassFailResult = null;
                    }
                    else
                    {
                        PassFailResult = _currentDocument.SourceInspectionResult.CombinedEvaluation.PassesAll;
                    }

                    // The focus bar gets a source only when the inspection document also
                    // implements IFocusMetricsSource, and null otherwise.
                    _focusBar.Source = _currentDocument as IFocusMetricsSource;
                }
            }
        }

        /// <summary>
        /// Gets or sets the current endface document.
        /// </summary>
        /// <value>The current endface document.</value>
        public IEndfaceDocumentModel CurrentEndfaceDocument
        {
            get { return _currentEndfaceDocument; }
            set
            {
                if ( _currentEndfaceDocument != value )
                {
                    if ( _currentEndfaceDocument != null )
                    {
                        _currentEndfaceDocument.PropertyChanged -= new PropertyChangedEventHandler( docModel_PropertyChanged );
                    }

                    _currentEndfaceDocument = value;

                    if ( _currentEndfaceDocument != null )
                    {
                        _currentEndfaceDocument.PropertyChanged += new PropertyChangedEventHandler( docModel_PropertyChanged );
                    }

                    // Mirrors the inspection setter: only a non-null endface document clears
                    // CurrentDocument, and that setter, receiving null, does not clear this one
                    // back.
                    if ( value != null )
                        CurrentDocument = null;

                    _imageView.CurrentEndfaceDocument = value;

                    // Connector mode exists only when the endface document is also an
                    // IConnectorDocumentModel. The ConnectorDocument setter rebinds the ribbon
                    // grid and flips IsConnector, which requests a layout. It runs before
                    // UpdatePanButtons because that method reads _connectorDocument.
                    ConnectorDocument = _currentEndfaceDocument as IConnectorDocumentModel;
                    UpdatePassFailResult();
                    _focusBar.Source = _currentEndfaceDocument;
                    UpdatePanButtons();
                }
            }
        }

        /// <summary>
        /// Gets or sets the connector document.
        /// </summary>
        /// <value>The connector document.</value>
        IConnectorDocumentModel ConnectorDocument
        {
            get { return _connectorDocument; }
            set
            {
                if ( _connectorDocument != value )
                {
                    _connectorDocument = value;
                    // Handing the document to the grid rebinds its cells and selection.
                    // IsConnector then decides which branch OnLayout takes.
                    _ribbonGrid.CurrentDocument = _connectorDocument;
                    IsConnector = _connectorDocument != null;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connector.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is connector; otherwise, <c>false</c>.
        /// </value>
        bool IsConnector
        {
            get
            {
                return _isConnector;
            }
            set
            {
                if ( _isConnector != value )
                {
                    _isConnector = value;
                    // Only a real change requests layout, which reruns OnLayout to show or hide
                    // the connector controls.
                    RequestLayout();
                }
            }
        }

        /// <summary>
        /// Gets or sets the pass fail result.
        /// </summary>
        /// <value>The pass fail result.</value>
        bool? PassFailResult
        {
            get { return _passFailResult; }
            set
            {
                if ( _passFailResult != value )
                {
                    _passFailResult = value;
                    // Example: null keeps PassFailUnknown, true picks PassBorder and false picks
                    // FailBorder, applied as the border view's background.
                    int bkgdResID = Resource.Drawable.PassFailUnknown;
                    if ( _passFailResult.HasValue )
                        bkgdResID = _passFailResult.Value ? Resource.Drawable.PassBorder : Resource.Drawable.FailBorder;
                    _colorBorderView.Background = Context.Resources.GetDrawable( bkgdResID );
                }
            }
        }

        /// <summary>
        /// Gets the image view.
        /// </summary>
        /// <value>The image view.</value>
        public FCProImageView ImageView
        {
            get { return _imageView; }
        }

        #endregion

        #region UI Overrides

        /// <summary>
        /// Called when [layout].
        /// </summary>
        /// <param name="changed">if set to <c>true</c> [changed].</param>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="right">The right.</param>
        /// <param name="bottom">The bottom.</param>
        protected override void OnLayout( bool changed, int left, int top, int right, int bottom )
        {
            // Width and height are this view's own size; left, top, right and bottom are in parent
            // coordinates, while every child frame below is relative to this view.
            int width = right - left;
            int height = bottom - top;

            if ( !_isConnector )
            {
                // Trim 5 px from all sides and center the ratio
                int indent = DroidUtils.DpToPx( 5 );
                // Worked example at one pixel per dp: an 800 x 600 view gives a 790 x 590 box for
                // the image.
                int imageBoxWidth = width - 2 * indent;
                int imageBoxHeight = height - 2 * indent;
                const double DEFAULT_RATIO = 4.0 / 3.0;
                double ratio = DEFAULT_RATIO;
                // A ratio that is not finite and positive, such as NaN, zero or a negative value,
                // falls back to 4:3.
                if ( MiscUtils.IsFinitePositive( _imageView.ImageAspectRatio ) )
                    ratio = _imageView.ImageAspectRatio;
                var frame = FCMUtils.ComputeImageFrame( imageBoxWidth, imageBoxHeight, ratio );  
                
                // Continuing the example: if the computed frame were 760 x 570 at (15, 10), the
                // cropper becomes (15, 10, 770, 580). The image then sits at (5, 5, 760, 570)
                // inside it, leaving a ring one indent wide where the border view shows.
                var cropFrame = new Rectangle( frame.X, frame.Y, frame.Width + 2 * indent, frame.Height + 2 * indent );
                DroidUtils.SetFrame( _imageViewCropper, cropFrame );
                                     
                DroidUtils.SetFrame( _imageView, new Rectangle( indent, indent, frame.Width, frame.Height ) );
                // The border fills the cropper, using the cropper's Width and Height as they stand
                // when this line runs.
                DroidUtils.SetFrame( _colorBorderView, new Rectangle( 0, 0, _imageViewCropper.Width, _imageViewCropper.Height ) );
                DroidUtils.SetFrame( _busyOverlay, cropFrame );

                // The pan and fail buttons are Gone, so they take no space. The grid is only
                // Invisible.
                _panLeftBtn.Visibility = ViewStates.Gone;
                _panRightBtn.Visibility = ViewStates.Gone;
                _prevFailBtn.Visibility = ViewStates.Gone;
                _nextFailBtn.Visibility = ViewStates.Gone;
                _ribbonGrid.Visibility = ViewStates.Invisible;

                // On phones the focus bar sits 10 dp from the view's left edge whatever frame.X
                // is, at 15 x 100 dp. On tablets it is inset 10 dp inside the image frame, at 20 x
                // 125 dp.
                if (_isPhone)
                    DroidUtils.SetFrame( _focusBar, new Rectangle( DroidUtils.DpToPx( 10 ), frame.Y + DroidUtils.DpToPx( 10 ),
                                                             DroidUtils.DpToPx( 15 ), DroidUtils.DpToPx( 100 ) ) );
                else
                    DroidUtils.SetFrame( _focusBar, new Rectangle( frame.X + DroidUtils.DpToPx( 10 ), frame.Y + DroidUtils.DpToPx( 10 ),
                                                            DroidUtils.DpToPx( 20 ), DroidUtils.DpToPx( 125 ) ) );
            }
            else
            {
                _panLeftBtn.Visibility = ViewStates.Visible;
                _panRightBtn.Visibility = ViewStates.Visible;
                _prevFailBtn.Visibility = ViewStates.Visible;
                _nextFailBtn.Visibility = ViewStates.Visible;
                _ribbonGrid.Visibility = ViewStates.Visible;

                int ribbonHeight = _ribbonGrid.DesiredHeight;
                // Tablets add one pixel (not a dp) to the reserved ribbon height. The grid frame
                // later subtracts it again, so the extra pixel separates the image area from the
                // grid.
                int yOffset = _isPhone ? 0 : 1;
                ribbonHeight += yOffset;
                // Leave 40px on either side for pan buttons
                int imageWidth = width - DroidUtils.DpToPx(80);
                // Example at one pixel per dp: an 800 x 600 tablet view with an 80 px grid gives
                // ribbonHeight 81 and an image area of 720 x 519. The frame computed there at
                // ratio 1.0 is then shifted right by 40 px to clear the left-hand buttons.
                int imageHeight = height - ribbonHeight;

                // Maintain 1.0 aspect ratio
                var imageFrame = FCMUtils.ComputeImageFrame( imageWidth, imageHeight, 1.0 );
                imageFrame.X += DroidUtils.DpToPx(40);

                DroidUtils.SetFrame( _imageViewCropper, imageFrame );

                DroidUtils.SetFrame( _colorBorderView, new Rectangle( 0, 0, imageFrame.Width, imageFrame.Height ) );

                // The overlay is measured with exact specs before framing, so it is told its final
                // size; the single-image branch frames it without measuring.
                _busyOverlay.Measure( MeasureSpec.MakeMeasureSpec( imageFrame.Width, MeasureSpecMode.Exactly ), MeasureSpec.MakeMeasureSpec( imageFrame.Height, MeasureSpecMode.Exactly ) );
                DroidUtils.SetFrame( _busyOverlay, imageFrame );

                // Leave 5 px of padding on the right/left. leave a small amount of padding on top and bottom
                int imageViewWidth = imageFrame.Width - DroidUtils.DpToPx( 10 );
                // The image view is inset 5 dp per side and is 4:3 taller than wide. Example: a
                // 519 wide frame gives width 509 and height (int)(678.67 + 0.5) = 679. With frame
                // height 519 and ribbonHeight 81, Y = (int)((519 - 81 - 679) / 2.0 + 0.5) = -120,
                // so the view starts above the cropper's top. The int cast truncates toward zero,
                // so adding 0.5 rounds half up only for non-negative values.
                int imageViewHeight = ( int )( imageViewWidth / 0.75 + 0.5 );
                int imageViewX = DroidUtils.DpToPx( 5 );
                int imageViewY = ( int )( ( imageFrame.Height - ribbonHeight - imageViewHeight ) / 2.0 + 0.5 );

                DroidUtils.SetFrame( _imageView, new Rectangle( imageViewX, imageViewY, imageViewWidth, imageViewHeight ) );

                if ( _isPhone )
                {
                    // On phones the focus bar stays 10 dp from the left edge and at least 10 dp
                    // from the top, moving down with imageFrame.Y when that is lower.
                    DroidUtils.SetFrame( _focusBar,
                                   new Rectangle( DroidUtils.DpToPx( 10 ),
                                                  Math.Max( DroidUtils.DpToPx( 10 ), imageFrame.Y ),
                                                  DroidUtils.DpToPx( 15 ),
                                                  DroidUtils.DpToPx( 100 ) ) );
                }
                else
                {
                    DroidUtils.SetFrame( _focusBar,
                                   new Rectangle( imageFrame.X + DroidUtils.DpToPx( 10 ), imageFrame.Y + DroidUtils.DpToPx( 10 ),
                                                  DroidUtils.DpToPx( 20 ), DroidUtils.DpToPx( 125 ) ) );
                }

                // Pan buttons are 30 x 40 dp. The left one ends 5 dp before the frame's left edge
                // (X - 35 + 30), and the right one starts 5 dp past its right edge. Vertically
                // both are centred over the span from 0 to bottom minus ribbonHeight. Example:
                // bottom 600 and ribbonHeight 81 give (int)((600 - 81 - 40) / 2.0 + 0.5) = 240.
                DroidUtils.SetFrame( _panLeftBtn,
                                     new Rectangle( imageFrame.X - DroidUtils.DpToPx( 35 ), 
                                                    ( int )( ( bottom - ribbonHeight - DroidUtils.DpToPx( 40 ) ) / 2.0 + 0.5 ),
                                                    DroidUtils.DpToPx( 30 ), DroidUtils.DpToPx( 40 ) ) );
                DroidUtils.SetFrame( _panRightBtn,
                                     new Rectangle( imageFrame.X + imageFrame.Width + DroidUtils.DpToPx(5), 
                                                    ( int )( ( bottom - ribbonHeight - DroidUtils.DpToPx( 40 ) ) / 2.0 + 0.5 ),
                                                    DroidUtils.DpToPx( 30 ), DroidUtils.DpToPx( 40 ) ) );

                // Fail buttons share the pan buttons' columns. Their bottom edge sits 10 dp above
                // the image frame's bottom: 50 dp up, 40 dp tall.
                DroidUtils.SetFrame( _prevFailBtn,
                                     new Rectangle( imageFrame.X - DroidUtils.DpToPx( 35 ), 
                                                    ( int )( ( imageFrame.Y + imageFrame.Height - DroidUtils.DpToPx( 50 ) ) ),
                                                    DroidUtils.DpToPx( 30 ), DroidUtils.DpToPx( 40 ) ) );
                DroidUtils.SetFrame( _nextFailBtn,
                                     new Rectangle( imageFrame.X + imageFrame.Width + DroidUtils.DpToPx(5), 
                                                    ( int )( ( imageFrame.Y + imageFrame.Height - DroidUtils.DpToPx( 50 ) ) ),
                                                    DroidUtils.DpToPx( 30 ), DroidUtils.DpToPx( 40 ) ) );

                // The grid is clamped to the view width and centred. It is DesiredHeight tall and
                // flush with bottom. Example: width 800 and a desired width of 302 give x =
                // (int)(498 / 2.0 + 0.5) = 249.
                int gridWidth = Math.Min( width, _ribbonGrid.GetDesiredWidth() );
                var gridframe = new Rectangle( (int)( ( width - gridWidth ) / 2.0 + 0.5 ), bottom - ( ribbonHeight - yOffset ), gridWidth, ribbonHeight - yOffset );
                // The grid is measured with exact specs before framing. On tablets GetDesiredWidth
                // reads the inner GridView's MeasuredWidth, which comes from an earlier measure
                // pass.
                _ribbonGrid.Measure( MeasureSpec.MakeMeasureSpec( gridframe.Width, MeasureSpecMode.Exactly ), MeasureSpec.MakeMeasureSpec( gridframe.Height, MeasureSpecMode.Exactly ) );
                DroidUtils.SetFrame( _ribbonGrid, gridframe );
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the PropertyChanged event of the docModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        void docModel_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Property names are matched as literal strings, so they must equal the names the
            // models raise. One handler serves both document types, and any other name is ignored.
            if ( e.PropertyName == "CurrentIndex" )
            {
                UpdatePanButtons();
            }
            else if ( e.PropertyName == "CurrentFiberImage" )
            {
                UpdatePassFailResult();
            }
            else if ( e.PropertyName == "IsLoading" )
            {
                UpdateBusyOverlay();
            }
            else if ( e.PropertyName == "ShowOverlays" )
            {
                UpdateShowOverlays();
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the imageView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        void imageView_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if ( e.PropertyName == "ImageAspectRatio" )
            {
                // A new aspect ratio changes the frame computed in OnLayout, so layout is
                // requested again.
                RequestLayout();
            }
        }

        #region Update UI

        /// <summary>
        /// Updates the pan buttons.
        /// </summary>
        void UpdatePanButtons()
        {
            // Notifications can arrive off the UI thread, because the tap handlers set
            // CurrentIndex through ThreadPoolHelper. So the method reposts itself to the UI thread
            // and returns before touching any view.
            if ( !UIApp.IsMainThread() )
            {
                UIApp.InvokeOnUIThread( UpdatePanButtons );
                return;
            }

            if ( _connectorDocument != null && _connectorDocument.ConnectorTest.FiberCount > 0 )
            {
                var currIdx = _connectorDocument.CurrentIndex;
                var numFibers = _connectorDocument.ConnectorTest.FiberCount;
                // Pan buttons are enabled by index bounds only. The tap handlers also skip fibers
                // that are not viewable, so an enabled button can do nothing when no viewable
                // fiber lies that way.
                _panLeftBtn.Enabled = currIdx > 0;
                _panRightBtn.Enabled = currIdx < numFibers - 1;

                // Compute the next fail button visibility
                int i = currIdx - 1;
                while ( i >= 0 && _connectorDocument.ConnectorTest.FiberStates[i] != RibbonConnectorCellState.Fail )
                    i--;
                // Example: with states Pass, Fail, Pass, Pass, Fail, Pass and currIdx 2, the
                // backward scan stops at 1 and the forward scan at 4. With currIdx 4 the forward
                // scan runs to 6 (numFibers) and stores -1, while the backward scan reaches -1 on
                // its own when no fail lies to the left.
                _prevFailIndex = i;

                i = currIdx + 1;
                while ( i < numFibers && _connectorDocument.ConnectorTest.FiberStates[i] != RibbonConnectorCellState.Fail )
                    i++;
                _nextFailIndex = i < numFibers ? i : -1;

                _prevFailBtn.Enabled = _prevFailIndex >= 0;
                _nextFailBtn.Enabled = _nextFailIndex >= 0;
            }
            else
            {
                _panLeftBtn.Enabled = false;
                _panRightBtn.Enabled = false;
            }
        }

        /// <summary>
        /// Updates the pass fail result.
        /// </summary>
        void UpdatePassFailResult()
        {
            if ( !UIApp.IsMainThread() )
            {
                UIApp.InvokeOnUIThread( UpdatePassFailResult );
                return;
            }

            // The border follows the pass/fail result of the endface document's current fiber
            // image, and is unknown when either is missing.
            if ( _currentEndfaceDocument != null && _currentEndfaceDocument.CurrentFiberImage != null )
            {
                PassFailResult = _currentEndfaceDocument.CurrentFiberImage.PassFailResult;
            }
            else
            {
                PassFailResult = null;
            }
        }

        /// <summary>
        /// Updates the busy overlay.
        /// </summary>
        void UpdateBusyOverlay()
        {
            if ( !UIApp.IsMainThread() )
            {
                UIApp.InvokeOnUIThread( UpdateBusyOverlay );
                return;
            }

            // Hiding first and showing only for a loading connector document means that a plain
            // endface document or an inspection document never shows the overlay.
            _busyOverlay.Visibility = ViewStates.Invisible;
            if ( _connectorDocument != null && _connectorDocument.IsLoading )
                _busyOverlay.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Updates the show overlays.
        /// </summary>
        void UpdateShowOverlays()
        {
            // This check comes before the thread hop: on phones in connector mode the focus bar's
            // visibility is left as it is.
            if ( _isConnector && _isPhone )
                return;

            if ( !UIApp.IsMainThread() )
            {
                UIApp.InvokeOnUIThread( UpdateShowOverlays );
                return;
            }

            // The two document types map ShowOverlays the opposite way. The inspection document
            // hides the bar while ShowOverlays is true, and the endface document hides it only
            // when ShowOverlays compares equal to false. With neither document the bar is shown.
            if ( _currentDocument != null )
                _focusBar.Visibility = _currentDocument.ShowOverlays ? ViewStates.Invisible : ViewStates.Visible;
            else if ( _currentEndfaceDocument != null )
                _focusBar.Visibility = _currentEndfaceDocument.ShowOverlays == false ? ViewStates.Invisible : ViewStates.Visible;
            else
                _focusBar.Visibility = ViewStates.Visible;
        }

        #endregion

        #region Button Tapped

        /// <summary>
        /// Handles the Tapped event of the panLeftBtn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void panLeftBtn_Tapped( object sender, EventArgs e )
        {
            // Taps are ignored while the document loads. From the current index the loop walks
            // left past fibers that are not viewable. Example: at index 3 with fibers 2 and 1 not
            // viewable and 0 viewable, it picks 0; with no viewable fiber it picks nothing.
            if ( _connectorDocument != null && _connectorDocument.ConnectorTest.FiberCount > 0 && !_connectorDocument.IsLoading )
            {
                int index = _connectorDocument.CurrentIndex - 1;
                while ( index >= 0 && !_connectorDocument.ConnectorTest.FiberStates[index].IsViewable() )
                    index--;
                if ( index >= 0 )
                {
                    // The index is a local, so the queued lambda writes the value found here. The
                    // model's CurrentIndex notification then reaches docModel_PropertyChanged,
                    // which moves UpdatePanButtons back to the UI thread.
                    ThreadPoolHelper.Enqueue( () => _connectorDocument.CurrentIndex = index );
                }
            }
        }

        /// <summary>
        /// Handles the Tapped event of the panRightBtn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void panRightBtn_Tapped( object sender, EventArgs e )
        {
            if (_connectorDocument != null && _connectorDocument.ConnectorTest.FiberCount > 0 && !_connectorDocument.IsLoading)
            {
                int index = _connectorDocument.CurrentIndex + 1;
                int numFibers = _connectorDocument.ConnectorTest.FiberCount;
                // The same scan runs rightward and stops at numFibers when no viewable fiber
                // remains.
                while (index < numFibers && !_connectorDocument.ConnectorTest.FiberStates[index].IsViewable())
                    index++;
                if (index < numFibers)
                {
                    ThreadPoolHelper.Enqueue(() => _connectorDocument.CurrentIndex = index);
                }
            }
        }

        /// <summary>
        /// Handles the Tapped event of the prevFailBtn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void prevFailBtn_Tapped( object sender, EventArgs e )
        {
            // Uses the fail index cached by the last UpdatePanButtons. Unlike the pan handlers, it
            // does not check whether that fiber is viewable.
            if ( _prevFailIndex >= 0 && !_connectorDocument.IsLoading )
            {
                ThreadPoolHelper.Enqueue( () => _connectorDocument.CurrentIndex = _prevFailIndex );
            }
        }

        /// <summary>
        /// Handles the Tapped event of the nextFailBtn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void nextFailBtn_Tapped( object sender, EventArgs e )
        {
            if ( _nextFailIndex >= 0 && !_connectorDocument.IsLoading )
            {
                ThreadPoolHelper.Enqueue( () => _connectorDocument.CurrentIndex = _nextFailIndex );
            }
        }

        #endregion

        #endregion

        #region Private members

        /// <summary>
        /// At most one of the two document fields is non-null. _connectorDocument is always
        /// _currentEndfaceDocument cast to IConnectorDocumentModel, or null.
        /// </summary>
        IInspectionDocumentModel _currentDocument;
        IEndfaceDocumentModel _currentEndfaceDocument;
        IConnectorDocumentModel _connectorDocument;

        FCProImageView _imageView;
        FrameLayout _colorBorderView;
        ManualLayout _imageViewCropper;
        ArrowButton _panLeftBtn, _panRightBtn;
        NextFailButton _prevFailBtn, _nextFailBtn;
        FocusBar _focusBar;
        bool _isConnector;
        RibbonConnectorGrid _ribbonGrid;

        bool? _passFailResult;

        BusyOverlay _busyOverlay;

        /// <summary>
        /// -1 means no failing fiber in that direction; UpdatePanButtons recomputes both on each
        /// CurrentIndex change.
        /// </summary>
        int _nextFailIndex = -1;
        int _prevFailIndex = -1;

        bool _isPhone;
        #endregion
    }

    /// <summary>
    /// ArrowButton subclass that adds a filled black polygon chosen by Direction, with red as its
    /// normal color, a fixed pressed color and a disabled color from resources.
    /// </summary>
    public class NextFailButton : ArrowButton
    {
        public NextFailButton( Context context )
            : base( context)
        {
            Initialize( null );
        }
        public NextFailButton( Context context, IAttributeSet attrs )
            : base( context, attrs)
        {
            Initialize( attrs );
        }
        public NextFailButton( Context context, IAttributeSet attrs, int defStyle )
            : base( context, attrs, defStyle )
        {
            Initialize( attrs );
        }

        protected override void Initialize( IAttributeSet attrs )
        {
            // The shape objects exist before base.Initialize runs. The shape view is added after
            // it, so it is the last child and draws on top of whatever the base adds.
            _shapeView = new ShapeView( Context );
            _shapeView.NormalizeCoordinates = true;
            // Polygon points passed to SetPoints are given in this 12 by 16 coordinate space.
            _shapeView.NormalizingWidth = 12;
            _shapeView.NormalizingHeight = 16;

            _xshape = new Polygon();
            _xshape.Fill = true;
            _xshape.Color = Color.Black;
            _shapeView.Shapes.Add( _xshape );

            base.Initialize( attrs );

            AddView( _shapeView );
        }

        protected override void OnLayout( bool changed, int left, int top, int right, int bottom )
        {
            base.OnLayout( changed, left, top, right, bottom );
            // The shape view fills the button's bounds, in the button's own coordinates.
            _shapeView.Layout( 0, 0, right - left, bottom - top );
        }

        protected override void OnDirectionChanged()
        {
            base.OnDirectionChanged();

            switch ( Direction )
            {
                case ArrowDirection.Left:
                    // Each array holds 24 values, that is 12 x,y pairs. The Right array is the
                    // Left one mirrored with x' = 12 - x and y unchanged, so (9, 5) becomes (3,
                    // 5). Directions other than Left and Right keep the previous points.
                    _xshape.SetPoints( new float[] { 9, 5, 7, 7, 5, 5, 4, 6, 6, 8, 4, 10, 5, 11, 7, 9, 9, 11, 10, 10, 8, 8, 10, 6 } );
                    break;
                case ArrowDirection.Right:
                    _xshape.SetPoints( new float[] { 3, 5, 5, 7, 7, 5, 8, 6, 6, 8, 8, 10, 7, 11, 5, 9, 3, 11, 2, 10, 4, 8, 2, 6 } );
                    break;
            }
            _shapeView.Invalidate();
        }

        protected override void InitColors()
        {
            NormalColor = Color.Red;
            PressedColor = _PressedColor;
            // Only DisabledColor depends on resources; the pressed color is the shared static
            // field.
            DisabledColor = Context.Resources.GetColor( Resource.Color.DisabledShape );
        }

        ShapeView _shapeView;
        Polygon _xshape;

        static readonly Color _PressedColor = Color.Rgb(171,0,0);
    }

    /// <summary>
    /// Hosts an inflated GridView, feeds it ribbon cells through a list adapter, keeps the
    /// adapter's selection and the document's CurrentIndex in step both ways, and reports the size
    /// EndfaceDocumentView.OnLayout should give it.
    /// </summary>
    public class RibbonConnectorGrid : FrameLayout
    {
        #region Constructor / Init

        /// <summary>
        /// Initializes a new instance of the <see cref="RibbonConnectorGrid"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public RibbonConnectorGrid( Context context )
            : base( context )
        {
            Initialize( null );
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RibbonConnectorGrid"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">The attrs.</param>
        public RibbonConnectorGrid( Context context, IAttributeSet attrs )
            : base( context, attrs )
        {
            Initialize( attrs );
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RibbonConnectorGrid"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">The attrs.</param>
        /// <param name="defStyle">The def style.</param>
        public RibbonConnectorGrid( Context context, IAttributeSet attrs, int defStyle )
            : base( context, attrs, defStyle )
        {
            Initialize( attrs );
        }

        /// <summary>
        /// Initializes the specified attrs.
        /// </summary>
        /// <param name="attrs">The attrs.</param>
        void Initialize( IAttributeSet attrs )
        {
            _isPhone = Context.Resources.GetBoolean( Resource.Boolean.is_phone_screen );
            if ( _isPhone )
            {
                // Passing this as the root attaches the inflated layout as children of this view.
                // Both layouts must contain a GridView with the gridView id for FindViewById below
                // to find it.
                Inflate( Context, Resource.Layout.ConnectorDocumentViewRibbonGrid_Phone, this );
            }
            else
            {
                Inflate( Context, Resource.Layout.ConnectorDocumentViewRibbonGrid_Tablet, this );
            }

            _gridView = FindViewById<GridView>( Resource.Id.gridView );
            // The row factory gives each item a RibbonConnectorGridCell. The PropertyChanged
            // subscription is how user selections get back to the document.
            _listAdapter = new FCMListViewAdapter<IRibbonConnectorCell>( Context, 0, 0, null );
            _listAdapter.RowViewFactory = () => { return new RibbonConnectorGridCell( Context ); };
            _listAdapter.ListView = _gridView;
            _listAdapter.PropertyChanged += listAdapter_PropertyChanged;

            // _rowHeight sets both the row height used by DesiredHeight and, on phones, the square
            // cell width used by GetDesiredWidth.
            if ( _isPhone )
                _rowHeight = DroidUtils.DpToPx( 24 );
            else
                _rowHeight = DroidUtils.DpToPx( 40 );
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the current document.
        /// </summary>
        /// <value>The current document.</value>
        public IConnectorDocumentModel CurrentDocument
        {
            get { return _currentDocument; }
            set
            {
                if ( _currentDocument != value )
                {
                    if ( _currentDocument != null )
                    {
                        _currentDocument.PropertyChanged -= currentDocument_PropertyChanged;
                    }

                    _currentDocument = value;

                    if ( _currentDocument != null )
                    {
                        // The flag is raised while cells load and the initial selection is
                        // applied, so the adapter's own SelectedIndex notification is not echoed
                        // back to the model as a queued write. The document is subscribed only
                        // after its cells are loaded.
                        _ignoreSelectedIndexChanged = true;
                        SetCellData( _currentDocument.Cells );
                        _currentDocument.PropertyChanged += currentDocument_PropertyChanged;
                        _listAdapter.SelectedIndex = _currentDocument.CurrentIndex;
                        _ignoreSelectedIndexChanged = false;
                    }
                }
            }
        }

        public GridView GridView { get { return _gridView; } }
        #endregion

        #region Methods

        /// <summary>
        /// Sets the cell data.
        /// </summary>
        /// <param name="cells">The cells.</param>
        public void SetCellData( IRibbonConnectorCell[,] cells )
        {
            // Cells are flattened column by column. Example: a [2, 4] array becomes [0,0], [1,0],
            // [0,1], [1,1] and so on, so list index k maps to cells[k % 2, k / 2].
            int rowCount = cells.GetLength( 0 );
            int colCount = cells.GetLength( 1 );

            _cellsList = new List<IRibbonConnectorCell>();
            for ( int j = 0; j < colCount; j++ )
            {
                for ( int i = 0; i < rowCount; i++ )
                {
                    _cellsList.Add( cells[i, j] );
                }
            }

            // The grid's column count is the array's first dimension, so the fields describe the
            // grid as shown, swapped against the array: a [2, 4] array shows 2 columns and 4 rows.
            // Zero-sized dimensions give 0 columns and a desired height of 0.
            _gridView.SetNumColumns( rowCount );
            _rowCount = colCount;
            _colCount = rowCount;
            _listAdapter.DataSource = _cellsList;
            // Example: 4 grid rows on a tablet give 4 × 40 dp = 160 dp.
            _desiredHeight = _rowCount * _rowHeight;

        }

        /// <summary>
        /// Gets the height of the desired.
        /// </summary>
        /// <value>The height of the desired.</value>
        public int DesiredHeight
        {
            get { return _desiredHeight; }
        }

        public int GetDesiredWidth()
        {
            if ( _isPhone )
            {
                // Phone cells are square, so 8 columns at 24 dp need 192 dp.
                return _colCount * _rowHeight;
            }
            else
            {
                int numCols = Math.Max( 1, _colCount );
                int padding = ( numCols - 1 ) * DroidUtils.DpToPx( 1 );
                // Example at one pixel per dp: a MeasuredWidth of 305 with 7 columns gives 6 px of
                // gaps, a cell width of 299 / 7 = 42, and 294 + 6 + 2 = 302, dropping the 5 px
                // remainder. Max(1, ...) keeps the division defined when there are no columns.
                return ( ( ( _gridView.MeasuredWidth - padding ) / numCols ) * numCols ) + padding + DroidUtils.DpToPx( 2 );
            }
        }
        #endregion

        #region Event Handlers

        void currentDocument_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if ( e.PropertyName == "CurrentIndex" )
            {
                // The action reads CurrentIndex when it runs on the UI thread, not when the event
                // fires.
                Action a = () =>
                {
                    _listAdapter.SelectedIndex = _currentDocument.CurrentIndex;
                };
                if ( !UIApp.IsMainThread() )
                    UIApp.InvokeOnUIThread( a );
                else
                    a();
            }
        }

        void listAdapter_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if ( e.PropertyName == "SelectedIndex" && _currentDocument != null && !_ignoreSelectedIndexChanged )
            {
                // User selections are pushed to the model through ThreadPoolHelper.Enqueue; the
                // model's CurrentIndex notification then returns through
                // currentDocument_PropertyChanged.
                ThreadPoolHelper.Enqueue( () => _currentDocument.CurrentIndex = _listAdapter.SelectedIndex );
            }
        }

        #endregion

        #region Private members

        IConnectorDocumentModel _currentDocument;
        List<IRibbonConnectorCell> _cellsList;

        /// <summary>
        /// _rowCount and _colCount count the grid as displayed, not the array's dimensions.
        /// </summary>
        int _rowCount, _colCount, _rowHeight;
        int _desiredHeight;

        bool _isPhone;
        GridView _gridView;
        FCMListViewAdapter<IRibbonConnectorCell> _listAdapter;
        /// <summary>
        /// True only inside the CurrentDocument setter, while cells and the initial selection are
        /// applied.
        /// </summary>
        bool _ignoreSelectedIndexChanged;
        #endregion
    }

}
