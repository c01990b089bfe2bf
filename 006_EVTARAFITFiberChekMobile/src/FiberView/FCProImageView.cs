/*
 * Displays a document's selected image as a flattened bitmap and publishes that image's
 * width-to-height ratio. Assigning either document property goes through SetDocument, which moves
 * the change subscription and redraws at once. Later SelectedImage or ShowOverlays changes are
 * posted to the UI thread before UpdateImage reads the document again. When both documents are
 * set, the inspection document wins.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Mobile.FiberView
{
    /// <summary>
    /// Shows the selected image of its document (an inspection or an endface document), with the overlays when the
    /// document shows them. ImageAspectRatio is the image's width over its height (NaN without an image).
    /// </summary>
    public class FCProImageView : ImageView, INotifyPropertyChanged
    {
        IInspectionDocumentModel _document;
        IEndfaceDocumentModel _endfaceDocument;
        /// <summary>
        /// Starts as NaN, so a view without an image reports no ratio rather than zero.
        /// </summary>
        double _imageAspectRatio = double.NaN;

        public FCProImageView(Context context)
            : base(context)
        {
        }

        public FCProImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IInspectionDocumentModel CurrentDocument
        {
            get { return _document; }
            set { SetDocument(ref _document, value); }
        }

        public IEndfaceDocumentModel CurrentEndfaceDocument
        {
            get { return _endfaceDocument; }
            set { SetDocument(ref _endfaceDocument, value); }
        }

        public double ImageAspectRatio
        {
            get { return _imageAspectRatio; }
            private set
            {
                // Equals is used instead of != because NaN != NaN is true. With != every
                // NaN-to-NaN set would raise PropertyChanged, while double.NaN.Equals(double.NaN)
                // is true.
                if (!_imageAspectRatio.Equals(value))
                {
                    _imageAspectRatio = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("ImageAspectRatio"));
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the old document before storing the new one, so a dropped document no
        /// longer redraws this view. A document without INotifyPropertyChanged is drawn only when
        /// it is assigned.
        /// </summary>
        void SetDocument<T>(ref T field, T value) where T : class
        {
            var old = field as INotifyPropertyChanged;
            if (old != null)
                old.PropertyChanged -= document_PropertyChanged;
            field = value;
            var now = value as INotifyPropertyChanged;
            if (now != null)
                now.PropertyChanged += document_PropertyChanged;
            UpdateImage();
        }

        void document_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes are ignored. The redraw is posted to the UI thread, so
            // UpdateImage touches the view there whatever thread raised the change.
            if (e.PropertyName == "SelectedImage" || e.PropertyName == "ShowOverlays")
                UIApp.BeginInvokeOnUIThread(UpdateImage);
        }

        void UpdateImage()
        {
            FCProImageBase image = null;
            bool showOverlays = false;
            if (_document != null)
            {
                image = _document.SelectedImage;
                showOverlays = _document.ShowOverlays;
            }
            else if (_endfaceDocument != null)
            {
                image = _endfaceDocument.SelectedImage;
                // The == true comparison means any value but true hides the overlays.
                showOverlays = _endfaceDocument.ShowOverlays == true;
            }

            // A missing or zero-sized image clears the bitmap and resets the ratio to NaN. This
            // also keeps a zero height away from the division below.
            if (image == null || image.Image == null || image.Width <= 0 || image.Height <= 0)
            {
                SetImageBitmap(null);
                ImageAspectRatio = double.NaN;
                return;
            }
            // The overlay is passed only when overlays are shown; null gives the bare image.
            SetImageBitmap(GraphicsEngine.Flatten(image.Image, showOverlays ? image.Overlay : null, image.Width, image.Height));
            // The cast to double avoids integer division: a 640 by 480 image gives 1.333..., not
            // 1.
            ImageAspectRatio = (double)image.Width / image.Height;
        }
    }
}
