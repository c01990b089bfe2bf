using Hjg.Pngcs;
using Hjg.Pngcs.Chunks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Graphix
{
    public class PngImageBase : IDisposable
    {
        private PngMetadata _metadata;
        private List<PngChunkTextVar> _loadedTexts;
        private IDictionary<string, string> _textTags;

        public PngImageBase()
        {
        }

        /// <summary>
        /// Get or set the image
        /// </summary>
        /// <remarks>
        /// When set image, you also need to set the text tags
        /// </remarks>
        public Image Image { get; set; }

        /// <summary>
        /// Gets the collection of text tags associated an image
        /// </summary>
        protected IDictionary<string, string> TextTags
        {
            get
            {
                if (_textTags == null)
                {
                    _textTags = new Dictionary<string, string>();
                }

                return _textTags;
            }
        }

        /// <summary>
        /// Gets the text tags by key.  Returns all values found in the loaded file joined by line breaks.
        /// </summary>
        /// <param name="key">Key to look for.</param>
        /// <returns>The value if one is found, else null.</returns>
        public string GetTextTag(string key)
        {
            string value;

            if (_metadata != null)
            {
                var textVars = _metadata.GetTxtsForKey(key);
                if (textVars.Count > 0)
                {
                    return String.Join("\r\n", textVars.Select(c => c.GetVal()));
                }
            }

            TextTags.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Sets the specified text key to the group
        /// </summary>
        /// <param name="key">Text key</param>
        /// <param name="value">value</param>
        public void SetTextTag(string key, string value)
        {
            TextTags[key] = value;
        }

        /// <summary>
        /// Save the combined image to a path
        /// </summary>
        /// <param name="filePath"></param>
        public virtual void Save(string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            using (var stream = new MemoryStream())
            {
                using (var fileStream = File.Create(filePath))
                {
                    // combine the image and the overlay, save as png temporarily for getting metadata
                    ImageFormat format = ImageFormat.Png;
                    GraphicsEngine.Current.Save(this.Image, stream, format);

                    stream.Seek(0, SeekOrigin.Begin);
                    var combinedReader = new PngReader(stream);
                    var finalWriter = new PngWriter(fileStream, combinedReader.ImgInfo);

                    // copy palette (if exists) in PLTE chunk, should be done first (before writing the rows)
                    finalWriter.CopyChunksFirst(combinedReader, ChunkCopyBehaviour.COPY_ALL);
                    var m3 = finalWriter.GetMetadata();

                    // Keep texts from original file; a text tag set with the same key replaces the loaded text
                    if (_loadedTexts != null)
                    {
                        foreach (var text in _loadedTexts)
                        {
                            m3.SetText(text.GetKey(), text.GetVal(), false, false);
                        }
                    }
                    if (_textTags != null)
                    {
                        foreach (var keyValuePair in _textTags)
                        {
                            m3.SetText(keyValuePair.Key, keyValuePair.Value, false, false);
                        }
                    }

                    // write rows    
                    for (int row = 0; row < combinedReader.ImgInfo.Rows; row++)
                    {
                        ImageLine l1 = combinedReader.ReadRow(row);
                        finalWriter.WriteRow(l1, row);
                    }
                    combinedReader.End();
                    finalWriter.End();
                }
            }
        }

        /// <summary>
        /// Loads the png image.
        /// </summary>
        /// <param name="filePath">The full path to the png file.</param>
        public virtual void Load(string filePath)
        {
            Dispose();

            using (var pngStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Load the main image
                this.Image = GraphicsEngine.Current.FromStream(pngStream);

                // Load header
                pngStream.Seek(0, SeekOrigin.Begin);
                PngReader reader1 = new PngReader(pngStream);
                reader1.ReadSkippingAllRows();

                _metadata = reader1.GetMetadata();
                _loadedTexts = reader1.GetChunksList().GetChunks().OfType<PngChunkTextVar>().ToList();
            }
        }

        /// <summary>
        /// Releases the image resource
        /// </summary>
        public void Dispose()
        {
            this.Image = null;
            _metadata = null;
            _loadedTexts = null;
        }
    }
}
