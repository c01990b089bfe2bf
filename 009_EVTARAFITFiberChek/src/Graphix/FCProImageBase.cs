using System;
using System.IO;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// Image overlay container for an FSDImage.
    /// </summary>
    [Serializable()]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FCProImageBase
    {
        /// <summary>
        /// Creates a new instance of the <c>FCProImageBase</c>.
        /// </summary>
        public FCProImageBase()
        {

        }

        /// <summary>
        /// Gets or sets the overlay.
        /// </summary>
        public virtual GraphicOverlay Overlay
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        public virtual Image Image
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the image width, in pixels.
        /// </summary>
        public virtual int Width
        {
            get
            {
                if (this.Image == null)
                {
                    return 0;
                }
                return this.Image.Width;
            }
        }

        /// <summary>
        /// Gets the image height, in pixels.
        /// </summary>
        public virtual int Height
        {
            get
            {
                if (this.Image == null)
                {
                    return 0;
                }
                return this.Image.Height;
            }
        }

        /// <summary>
        /// Save an image to a file.
        /// </summary>
        /// <param name="filePath">The path to save the image file to.</param>
        /// <param name="format">The image format to use.</param>
        /// <param name="width">The width to save the image in, in pixels, including the border, title, and footer.</param>
        /// <param name="height">The height to save the image in, in pixels, including the border, title, and footer.</param>
        /// <param name="includeOverlays">true to include this overlay when saving; otherwise, false to only save the raw image data.</param>
        public void Save(string filePath, ImageFormat format, int width, int height, bool includeOverlays)
        {
            using (var stream = File.Create(filePath))
            {
                this.Save(stream, format, width, height, includeOverlays);
            }
        }

        /// <summary>
        /// Save an image to a file.
        /// </summary>
        /// <param name="stream">The stream to save the image to.</param>
        /// <param name="format">The image format to use.</param>
        /// <param name="width">The width to save the image in, in pixels, including the border, title, and footer.</param>
        /// <param name="height">The height to save the image in, in pixels, including the border, title, and footer.</param>
        /// <param name="includeOverlays">true to include this overlay when saving; otherwise, false to only save the raw image data.</param>
        public void Save(Stream stream, ImageFormat format, int width, int height, bool includeOverlays)
        {
            if (includeOverlays)
            {
                var graphix = GraphicsEngine.Current;
				graphix.Flatten(this.Image, this.Overlay, stream, format, width, height);
            }
            else
            {
				var graphix2 = GraphicsEngine.Current;
				graphix2.Save(this.Image, stream, format, width, height);
            }
        }
    }
}
