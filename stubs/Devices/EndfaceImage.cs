// Stand-in for the P5000i microscope's camera and its on-device analysis: frames come from an image file.
namespace EVTARA.FIT.Stubs.Devices
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Hjg.Pngcs;

    /// <summary>
    /// A fiber end face seen by the simulated camera: 8-bit gray pixels at low magnification, the fiber centre found
    /// from the bright glass, a 2x high-magnification view, and the dark or bright particles that stand out of their ring.
    /// </summary>
    public class EndfaceImage
    {
        private const int DefectContrast = 40;

        /// <summary>
        /// Loads a PNG (gray or RGB, 8 bits a sample) taken at the given scale.
        /// </summary>
        public EndfaceImage(string pngPath, double micronsPerPixel)
        {
            MicronsPerPixel = micronsPerPixel;
            using (var stream = File.OpenRead(pngPath))
            {
                var reader = new PngReader(stream);
                Width = reader.ImgInfo.Cols;
                Height = reader.ImgInfo.Rows;
                int channels = reader.ImgInfo.Channels;
                int colors = channels >= 3 ? 3 : 1;
                Pixels = new byte[Width * Height];
                for (int y = 0; y < Height; y++)
                {
                    int[] line = reader.ReadRow(y).Scanline;
                    for (int x = 0; x < Width; x++)
                    {
                        int sum = 0;
                        for (int c = 0; c < colors; c++) sum += line[x * channels + c];
                        Pixels[y * Width + x] = (byte)(sum / colors);
                    }
                }
                reader.End();
            }
            FindCenter();
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Low-magnification pixels, row by row.</summary>
        public byte[] Pixels { get; private set; }

        public double MicronsPerPixel { get; private set; }

        public double CenterX { get; private set; }

        public double CenterY { get; private set; }

        /// <summary>
        /// The pixels at the given magnification: high magnification is the centre half of the view, twice as large.
        /// </summary>
        public byte[] View(bool highMag)
        {
            if (!highMag) return Pixels;
            var view = new byte[Width * Height];
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    int sx = Clamp((int)(CenterX + (x - Width / 2) / 2.0), Width);
                    int sy = Clamp((int)(CenterY + (y - Height / 2) / 2.0), Height);
                    view[y * Width + x] = Pixels[sy * Width + sx];
                }
            }
            return view;
        }

        /// <summary>
        /// Finds the particles: connected pixels that differ by more than the defect contrast from the medians of their
        /// ring around the fiber centre and of the rings either side (so that edges are not taken for particles),
        /// out to the given radius in microns.
        /// </summary>
        public IList<Particle> FindParticles(double maxRadiusUM)
        {
            int maxRing = (int)Math.Ceiling(maxRadiusUM / MicronsPerPixel) + 1;
            var rings = new List<byte>[maxRing + 1];
            for (int i = 0; i <= maxRing; i++) rings[i] = new List<byte>();
            for (int i = 0; i < Pixels.Length; i++)
            {
                int ring = RingOf(i);
                if (ring <= maxRing) rings[ring].Add(Pixels[i]);
            }
            var medians = rings.Select(r => r.Count == 0 ? 0 : r.OrderBy(v => v).ElementAt(r.Count / 2)).ToArray();

            var marked = new bool[Pixels.Length];
            for (int i = 0; i < Pixels.Length; i++)
            {
                int ring = RingOf(i);
                marked[i] = ring <= maxRing && Enumerable.Range(Math.Max(0, ring - 1), Math.Min(maxRing, ring + 1) - Math.Max(0, ring - 1) + 1)
                    .All(r => Math.Abs(Pixels[i] - medians[r]) > DefectContrast);
            }

            var particles = new List<Particle>();
            for (int i = 0; i < Pixels.Length; i++)
            {
                if (!marked[i]) continue;
                var pixels = new List<int>();
                var stack = new Stack<int>();
                stack.Push(i);
                marked[i] = false;
                while (stack.Count > 0)
                {
                    int p = stack.Pop();
                    pixels.Add(p);
                    int x = p % Width, y = p / Width;
                    foreach (int n in new[] { x > 0 ? p - 1 : -1, x < Width - 1 ? p + 1 : -1, y > 0 ? p - Width : -1, y < Height - 1 ? p + Width : -1 })
                    {
                        if (n >= 0 && marked[n])
                        {
                            marked[n] = false;
                            stack.Push(n);
                        }
                    }
                }
                particles.Add(new Particle(this, pixels));
            }
            return particles;
        }

        private int RingOf(int index)
        {
            return (int)Math.Sqrt(Sq(index % Width - CenterX) + Sq(index / Width - CenterY));
        }

        private void FindCenter()
        {
            int threshold = (Pixels.Min(p => (int)p) + Pixels.Max(p => (int)p)) / 2;
            double sx = 0, sy = 0;
            int count = 0;
            for (int i = 0; i < Pixels.Length; i++)
            {
                if (Pixels[i] <= threshold) continue;
                sx += i % Width;
                sy += i / Width;
                count++;
            }
            CenterX = count > 0 ? sx / count : Width / 2.0;
            CenterY = count > 0 ? sy / count : Height / 2.0;
        }

        private static int Clamp(int value, int size)
        {
            return Math.Max(0, Math.Min(size - 1, value));
        }

        private static double Sq(double d)
        {
            return d * d;
        }

        /// <summary>
        /// A particle found on the end face, measured in microns from the fiber centre.
        /// </summary>
        public class Particle
        {
            internal Particle(EndfaceImage image, IList<int> pixels)
            {
                double um = image.MicronsPerPixel;
                AreaUM2 = pixels.Count * um * um;
                DiameterUM = 2 * Math.Sqrt(AreaUM2 / Math.PI);
                XUM = (pixels.Average(p => p % image.Width) - image.CenterX) * um;
                YUM = (pixels.Average(p => p / image.Width) - image.CenterY) * um;
                RadiusUM = Math.Sqrt(Sq(XUM) + Sq(YUM));
                var radii = pixels.Select(p => Math.Sqrt(Sq(p % image.Width - image.CenterX) + Sq(p / image.Width - image.CenterY)) * um).ToList();
                MinRadiusUM = radii.Min();
                MaxRadiusUM = radii.Max();
            }

            public double AreaUM2 { get; private set; }

            public double DiameterUM { get; private set; }

            public double XUM { get; private set; }

            public double YUM { get; private set; }

            public double RadiusUM { get; private set; }

            public double MinRadiusUM { get; private set; }

            public double MaxRadiusUM { get; private set; }
        }
    }
}
