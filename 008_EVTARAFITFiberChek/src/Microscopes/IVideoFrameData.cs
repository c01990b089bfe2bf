using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    public interface IVideoFrameData
    {
        //Pointer to video frame data
        byte[] ImageBytes { get; }

        //Pixel formatting (ie Gray8, Bgrx32)
        PixelFormat PixelFormat { get; }

        // Image width
        int Width { get; }

        // Image height
        int Height { get; }

        /// <summary>
        /// The stride of the frame data (used internally by the video driver)
        /// </summary>
        int Stride { get; }

        int ReferenceCount { get; set; }
    }
}
