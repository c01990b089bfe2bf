using System;
using System.IO;

using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// Parameters controlling a file open/save dialog for image files.
    /// </summary>
    public class ImageFileDialogParams : FileDialogParams
    {
        /// <summary>
        /// Constructor initializes the dialog parameters to the
        /// defaults.
        /// </summary>
        public ImageFileDialogParams()
        {
            Filter = "Portable Network Graphic Files (*.png)|*.png|JPEG Files (*.jpg)|*.jpg|Bitmap Files (*.bmp)|*.bmp";
            FilterIndex = 1;
        }

        /// <summary>
        /// From the file extension of a path determines the appropriate image format.
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>An image format appropriate for the specified path</returns>
        public static ImageFormat GetImageFormat(string path)
        {
            string ext = Path.GetExtension(path);
            if (string.IsNullOrEmpty(ext))
            {
                throw new ArgumentException("No image file extension!");
            }
            
            if (ext.StartsWith("."))
            {
                ext = ext.Substring(1, ext.Length - 1);
            }

            switch (ext.ToLowerInvariant())
            {
                case "png":
                    return ImageFormat.Png;
                case "bmp":
                    return ImageFormat.Bmp;
                case "gif":
                    return ImageFormat.Gif;
                case "jpg":
                case "jpeg":
                    return ImageFormat.Jpeg;
                default:
                    throw new ArgumentException("Unsupported image extension: " + ext)
                    {
                        Data = { ["extension"] = ext }
                    };
            }
        }
    }
}
