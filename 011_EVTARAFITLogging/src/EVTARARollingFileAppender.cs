/*
 * A log4net rolling file appender that writes each log event either as text or as a
 * binary-serialized record, and tidies up older log files. ActivateOptions expands
 * %Environment.SpecialFolder.X% and %VAR% tokens in FileFolder into the target path and parses
 * FixFlagsString before the base class opens the file. OpenFile writes a format-properties
 * dictionary (binary) or FileHeader (text) into each newly created file, then queues
 * ManageBackups, which gzip-compresses matching backups and deletes those past the count or
 * total-size limits. In binary mode Append serializes events through a BitwiseComplementStream
 * over the locked file stream. OpenLogFile reads such files back, decompressing as needed and
 * resyncing on "_ECK" marks after unreadable records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EVTARA.FIT.DotNetCommons;
using log4net.Appender;
using log4net.Core;
using log4net.Util;

namespace EVTARA.FIT.Logging
{
    public class EVTARARollingFileAppender : RollingFileAppender
    {
        /// <summary>
        /// Set by OpenFile to the path log4net is opening.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// Folder path after token expansion. ManageBackups scans this folder for backup files.
        /// </summary>
        private string _expandedFolderPath;
        /// <summary>
        /// Stays true until the first Append completes, so the "_ECK" mark is written only before
        /// the first binary event this instance appends.
        /// </summary>
        private bool _isFirstLoggingEvent = true;
        private BitwiseComplementStream _bitComplStream;
        private GZipStream _gzipStream;
        private BinaryFormatter _serializer;
        private IDictionary<string, object> _serialFormatProperties; //used to define the binary format of a written log file
        private long _maxBackupTotalSize;

        public EVTARARollingFileAppender()
        {
            _serializer = new BinaryFormatter();

            _serialFormatProperties = new Dictionary<string, object>(new StringComparer());
            // OpenLogFile reads this dictionary first. A "BinaryFormat" value of "Bitwise
            // Complement" makes it decode the records through a BitwiseComplementStream.
            _serialFormatProperties["Version"] = new System.Version("1.0");
            _serialFormatProperties["BinaryFormat"] = "Bitwise Complement";
        }

        protected override void SetQWForFiles(TextWriter writer)
        {
            // JDSUQTW output goes through EVTARAQuietTextWriter. Every other format keeps the base
            // writer, which Append later casts to CountingQuietTextWriter for size accounting.
            if (Format == StreamFormat.JDSUQTW)
                QuietWriter = new EVTARAQuietTextWriter(writer, ErrorHandler);
            else
                base.SetQWForFiles(writer);
        }

        public string FileFolder { get; set; }

        public string FileName { get; set; }

        [Obsolete("Use Format property instead.")]
        public bool UseJDSUQTW { get; set; }

        public StreamFormat Format { get; set; }

        public string FileHeader { get; set; }

        public int MaxBackupCount { get; set; }

        /// <summary>
        /// Accepts log4net size strings. For example, "10MB" becomes 10485760 bytes, and an
        /// unparsable value falls back to 50 MB. If the property is never set, the limit stays 0,
        /// which ManageBackups treats as no size limit.
        /// </summary>
        public string MaxBackupTotalSize
        {
            get
            {
                return _maxBackupTotalSize.ToString(NumberFormatInfo.InvariantInfo);
            }
            set
            {
                _maxBackupTotalSize = OptionConverter.ToFileSize(value, (long)_50MB);
            }
        }

        public string FixFlagsString { get; set; }

        /// <summary>
        /// The FixFlags of the LoggingEvents that will get serialized.
        /// </summary>
        private static FixFlags _MyFix = FixFlags.ThreadName | FixFlags.Exception | FixFlags.LocationInfo | FixFlags.Message | FixFlags.Properties;
        /// <summary>
        /// This field is static, so an ActivateOptions call on any instance with a valid
        /// FixFlagsString changes the flags used by every instance and by SerializeToString.
        /// </summary>
        private static FixFlags _effectiveFix = _MyFix;

        public override void ActivateOptions()
        {
            string expandedPath = FileFolder;

            // Runs only when exactly one special-folder token is present. For example,
            // "%Environment.SpecialFolder.CommonApplicationData%\Logs" parses
            // "CommonApplicationData" and substitutes that folder's path. If parsing fails, the
            // error goes to ErrorHandler and the token stays in the path.
            var matches = new Regex(@"%Environment\.SpecialFolder\.[^%]+%").Matches(expandedPath);
            if (matches.Count == 1)
            {
                var enumTypeString = matches[0].Value.Trim(new[] { '%' }).Replace("Environment.SpecialFolder.", "");

                try
                {
                    var specialDirectory = Environment.GetFolderPath(
                        (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), enumTypeString));
                    expandedPath = expandedPath.Replace(matches[0].Value, specialDirectory);
                    _expandedFolderPath = expandedPath;
                }
                catch (Exception ex)
                {
                    ErrorHandler.Error(ex.Message, ex);
                }
            }

            // Every remaining %NAME% token is replaced with that environment variable's value. An
            // unset variable yields null, and String.Replace then removes the token.
            matches = new Regex(@"%[^%]+%").Matches(expandedPath);

            foreach (Match match in matches)
            {
                var prefix = match.Value.Trim(new[] { '%' });

                expandedPath = expandedPath.Replace(match.Value, Environment.GetEnvironmentVariable(prefix));
            }

            _expandedFolderPath = expandedPath;
            // File must be set before base.ActivateOptions, because the base class opens this
            // path.
            File = Path.Combine(expandedPath, FileName);

            if (FixFlagsString != null)
            {
                // For example, "Message | Exception" splits and trims into two flags that are
                // OR-ed together. Entries that fail to parse are skipped, and if none parse, the
                // previous effective flags remain.
                string[] fixFlags = FixFlagsString.Split('|');

                List<FixFlags> fixFlagsList = new List<FixFlags>();

                foreach (var flagString in fixFlags)
                {
                    FixFlags flag;
                    if (Enum.TryParse(flagString.Trim(), out flag))
                        fixFlagsList.Add(flag);
                }

                if (fixFlagsList.Count > 0)
                {
                    FixFlags effectiveFix = FixFlags.None;
                    foreach(var flag in fixFlagsList)
                    {
                        effectiveFix |= flag;
                    }
                    _effectiveFix = effectiveFix;
                }
            }

            base.ActivateOptions();
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (Format == StreamFormat.Binary)
            {
                // The base class rolls the file here if needed, so the stream acquired below may
                // be a new file.
                AdjustFileBeforeAppend();

                lock (this)
                {
                    var stream = LockingModel.AcquireLock();

                    // The wrapper is reused, but it is re-pointed at the current locked stream
                    // because a roll replaces the underlying file stream.
                    if (_bitComplStream == null)
                        _bitComplStream = new BitwiseComplementStream(stream);
                    else
                        _bitComplStream.SourceStream = stream;

                    if (_isFirstLoggingEvent == true)
                    {
                        var bytes = Encoding.Unicode.GetBytes("_ECK");
                        _bitComplStream.Write(bytes, 0, bytes.Length);
                    }

                    // Fix decides which volatile event fields are captured before serialization.
                    // Afterwards, the writer's Count is set from the wrapper position so the base
                    // class's size-based rolling still sees how many bytes were written.
                    loggingEvent.Fix = EVTARARollingFileAppender._effectiveFix;
                    _serializer.Serialize(_bitComplStream, loggingEvent);

                    ((CountingQuietTextWriter)QuietWriter).Count = Math.Max(0, _bitComplStream.Position - 1);
                }
            }
            else
                base.Append(loggingEvent);

            // Cleared for both formats, so the mark is written only when the first event this
            // instance appends is binary.
            _isFirstLoggingEvent = false;
        }

        protected override void WriteHeader()
        {
            // Binary files skip the text header so the file starts with the serialized format
            // dictionary, which OpenLogFile deserializes from offset 0.
            if (Format != StreamFormat.Binary)
                base.WriteHeader();
        }

        protected override void WriteFooter()
        {
            if (Format != StreamFormat.Binary)
                base.WriteFooter();
        }

        // override parent method
        protected override void OpenFile(string fileName, bool append)
        {
            _filePath = fileName;
            // Existence is checked before base.OpenFile creates the file. Only a new file gets the
            // format dictionary or header, and only a new file triggers backup management.
            bool fileExisted = System.IO.File.Exists(_filePath);
            if (Format == StreamFormat.Binary)
            {
                //open the file with appropriate encoding
                Encoding = new UnicodeEncoding(bigEndian: false, byteOrderMark: false);
                base.OpenFile(fileName, append);

                if (fileExisted == false)
                {
                    lock (this)
                    {
                        var stream = LockingModel.AcquireLock();
                        // The dictionary goes to the raw stream, not through the complement
                        // wrapper, so a reader can decode it plainly and then pick the wrapper it
                        // names.
                        _serializer.Serialize(stream, _serialFormatProperties);
                    }
                    // Backup cleanup runs on a thread-pool thread so opening the file does not
                    // wait for compression and deletion. The callback argument is ignored.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ManageBackups));
                }
            }
            else
            {
                base.OpenFile(fileName, append);

                if (fileExisted == false)
                {
                    if (!string.IsNullOrEmpty(FileHeader))
                    {
                        Writer.WriteLine(FileHeader);
                    }
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ManageBackups));
                }
            }
        }

        private void ManageBackups(object unusedParam)
        {
            try
            {
                // For FileName "app.log", this matches backups such as "app.log.1". The active
                // "app.log" does not match because the pattern needs a dot and more text after the
                // name.
                var regex = new Regex(@"^" + FileName + @"\..*");

                //------ manage older log files

                var filesToDelete = new List<FileInfo>();

                var dirInfo = new DirectoryInfo(_expandedFolderPath);
                if (!dirInfo.Exists)
                    return;

                // Files are sorted newest first, so index i in the list below counts backups
                // starting from the newest.
                foreach (var info in dirInfo.GetFiles().OrderByDescending(f => f.LastWriteTime))
                {
                    if (regex.IsMatch(info.Name))
                        filesToDelete.Add(info);
                }

                // Compression happens before the size sum. Refresh reloads Length so the
                // compressed size is what counts toward the total.
                foreach (var info in filesToDelete)
                {
                    if (TryCompressFile(info.FullName))
                        info.Refresh();
                }

                // Example with MaxBackupCount 3, a 50 MB total and four 20 MB backups: i=0 (20) is
                // kept, i=1 (40) is kept, i=2 (60 > 50) is deleted, and i=3 is deleted by count. A
                // limit of 0 or less disables that check.
                long currSize = 0;
                for (int i = 0; i < filesToDelete.Count; i++)
                {
                    var info = filesToDelete[i];

                    currSize += info.Length;

                    if (i >= MaxBackupCount && MaxBackupCount > 0 || currSize > _maxBackupTotalSize && _maxBackupTotalSize > 0)
                        TryDeleteFile(info.FullName);
                }
            }
            catch (Exception ex)
            {
                LogLog.Error(typeof(EVTARARollingFileAppender), ex.Message, ex);
            }
        }

        private static void TryDeleteFile(string path)
        {
            try
            {
                System.IO.File.Delete(path);
            }
            catch (Exception ex)
            {
                LogLog.Warn(typeof(EVTARARollingFileAppender), ex.Message);
            }
        }

        private bool TryCompressFile(string filePath)
        {
            try
            {
                // Opening with ReadWrite fails while another handle blocks it. The exception is
                // caught below and logged as a warning.
                using (var sourceStream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.ReadWrite))
                {
                    //check for existing "GZIP" magic # to see if the file has already been compressed
                    var buffer = new byte[]{ 0, 0, 0, 0 };
                    sourceStream.Read(buffer, 0, 4);
                    
                    // A file that already starts with the ASCII tag "GZIP" is left untouched.
                    // Returning false skips the Refresh in ManageBackups.
                    if (Encoding.ASCII.GetString(buffer) == "GZIP")
                        return false; //no work needed
                    
                    sourceStream.Position = 0;

                    // The compressed copy is the four ASCII bytes "GZIP" followed by gzip data,
                    // which is the layout OpenStream checks for.
                    using (var destinationStream = System.IO.File.Create(filePath + ".gzip"))
                    {
                        buffer = Encoding.ASCII.GetBytes("GZIP");
                        destinationStream.Write(buffer, 0, 4);

                        using (var gzStream = new GZipStream(destinationStream, CompressionMode.Compress))
                        {
                            CopyStream(sourceStream, gzStream, 4096);
                        }
                    }
                }

                // The original is replaced under its own name, so later ManageBackups runs still
                // match it and see the tag.
                System.IO.File.Delete(filePath);
                System.IO.File.Move(filePath + ".gzip", filePath);
            }
            catch (Exception ex)
            {
                LogLog.Warn(typeof(EVTARARollingFileAppender), ex.Message);
            }

            return true;
        }

        private static void CopyStream(Stream source, Stream destination, int bufferSize)
        {
            // Copies until Read returns 0. Each block writes only readCount bytes, so a short
            // final read is handled.
            var buffer = new byte[bufferSize];

            while (true)
            {
                var readCount = source.Read(buffer, 0, buffer.Length);
                if (readCount == 0)
                {
                    break;
                }
                destination.Write(buffer, 0, readCount);
            }
        }

        /// <summary>
        /// Returns true once the leading dictionary names a known format and the record loop has
        /// run. logEvents stays null if the file is missing or an exception escapes; otherwise it
        /// holds every LoggingEvent read, which may be a partial set.
        /// </summary>
        public static bool OpenLogFile(string filePath, out IList<LoggingEvent> logEvents)
        {
            var success = false;

            logEvents = null;

            try
            {
                if (System.IO.File.Exists(filePath))
                {
                    // Registers, for each listed log4net type, a pattern on its assembly name and
                    // full type name together with the type currently loaded.
                    var binder = new MappedSerializationBinder();
                    foreach (var eventType in new[] { typeof(LoggingEvent), typeof(Level), typeof(LocationInfo), typeof(StackFrameItem), typeof(MethodItem), typeof(PropertiesDictionary) })
                        binder.MapToType("^log4net,", "^" + Regex.Escape(eventType.FullName) + "$", eventType);
                    var formatter = new BinaryFormatter() { Binder = binder };

                    IList<object> events = new List<object>();

                    using (var fileStream = OpenStream(filePath))
                    {
                        var dict = formatter.Deserialize(fileStream) as IDictionary<string, object>;

                        Stream deserializationStream = null;

                        if (dict != null)
                        {
                            // "Bitwise Complement" selects the complement wrapper, and a
                            // "Compression" key selects gzip. Any other dictionary leaves the
                            // stream null, so no events are read and the method returns false.
                            if (dict.ContainsKey("BinaryFormat") && (string)dict["BinaryFormat"] == "Bitwise Complement")
                                deserializationStream = new BitwiseComplementStream(fileStream);
                            else if (dict.ContainsKey("Compression"))
                                deserializationStream = new GZipStream(fileStream, CompressionMode.Decompress);
                        }

                        if (deserializationStream != null)
                        {
                            // Tracks the file position just after the last record that
                            // deserialized, so reading can restart from there.
                            var lastSuccessfulPosition = fileStream.Position;
                            while (fileStream.Position < fileStream.Length)
                            {
                                try
                                {
                                    events.Add(formatter.Deserialize(deserializationStream));
                                    lastSuccessfulPosition = fileStream.Position;
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);

                                    var hasMoreLogs = false;

                                    // A gzip stream cannot be repositioned, so reading ends at the
                                    // first failed record. For the complement wrapper, reading
                                    // rewinds to the last good position and scans forward for a
                                    // mark.
                                    if (!(deserializationStream is GZipStream))
                                    {
                                        //the (de)serialization stream could get muddled if it fails to read logs,
                                        //so reset it after we seek to the next succeeded log position
                                        deserializationStream.Position = lastSuccessfulPosition;
                                        hasMoreLogs = SeekToNextPlaceMark(deserializationStream);
                                    }

                                    if (!hasMoreLogs)
                                        break;
                                }
                            }

                            success = true;
                        }
                    }

                    // OfType keeps only LoggingEvent objects and drops anything else that was
                    // deserialized.
                    logEvents = new List<LoggingEvent>(events.OfType<LoggingEvent>());
                }
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }

        private static bool IsAtEndOfStream(Stream stream)
        {
            // For gzip, the compressed base stream's position and length are compared, because the
            // decompressing stream cannot report either.
            if (stream is GZipStream)
                stream = ((GZipStream)stream).BaseStream;

            return stream.Position >= stream.Length;
        }

        /// <summary>
        /// Reads 8 bytes (four UTF-16LE characters) and compares them with "_ECK", advancing the
        /// start by one byte after each miss. On a match, the stream is left just after the mark.
        /// With Length 100, the last window tried starts at 92, since 93 + 7 is not below 100.
        /// </summary>
        private static bool SeekToNextPlaceMark(Stream stream)
        {
            var startPosition = stream.Position;
            var moreLogsExist = false;

            var bytes = new byte[8];

            while (startPosition + 7 < stream.Length)
            {
                stream.Read(bytes, 0, 8);

                if (Encoding.Unicode.GetString(bytes) == "_ECK")
                {
                    moreLogsExist = true;
                    break;
                }
                else
                    //no match; seek forward one more byte and try again
                    stream.Position = ++startPosition;

            }

            return moreLogsExist;
        }

        private static Stream OpenStream(string filePath)
        {
            // FileShare.ReadWrite allows reading a log file that an appender still holds open for
            // writing.
            var compressedStream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            //detect compression
            var buffer = new[] { (byte)0, (byte)0, (byte)0, (byte)0 };
            compressedStream.Read(buffer, 0, 4);

            // A tagged file is fully decompressed into memory, because the earlier 4-byte read
            // already skipped the tag. OpenLogFile needs a stream whose Position and Length it can
            // use.
            if (Encoding.ASCII.GetString(buffer) == "GZIP")
            {
                var gzStream = new GZipStream(compressedStream, CompressionMode.Decompress);

                var targetStream = new MemoryStream();
                CopyStream(gzStream, targetStream, 4096);

                targetStream.Position = 0;
                return targetStream;
            }

            // An untagged file is rewound so deserialization starts at the format dictionary.
            compressedStream.Position = 0;
            return compressedStream;
        }

        const UInt32 _1MB = 1048576; //1024*1024 according to school

        /// <summary>
        /// Fallback total backup size used when MaxBackupTotalSize cannot be parsed.
        /// </summary>
        const UInt32 _50MB = _1MB * 50;

        //this method basically replicates the serialization process
        //that takes place on flushing to the log file.
        //The idea was to isolate the serialization data to see if
        //it compressed any differently vs. regular LoggingEvent serialization.
        //It was originally used to test the compression algorithm.
        public static string SerializeToString(LoggingEvent logEvent)
        {
            // Uses the same shared fix flags that Append applies before serializing.
            var eventData = logEvent.GetLoggingEventData(_effectiveFix);

            var parameters = new List<string>();

            //add event data fields here:
            parameters.Add(eventData.Domain);
            parameters.Add(eventData.ExceptionString);
            parameters.Add(eventData.Identity);
            // The level value and timestamp ticks are written as hexadecimal text.
            parameters.Add(eventData.Level.Value.ToString("X"));
            parameters.Add(eventData.LocationInfo.ClassName);
            parameters.Add(eventData.LocationInfo.FileName);
            parameters.Add(eventData.LocationInfo.LineNumber);
            parameters.Add(eventData.LocationInfo.MethodName);
            parameters.Add(eventData.LoggerName);
            parameters.Add(eventData.Message);
            parameters.Add(eventData.ThreadName);
            parameters.Add(eventData.TimeStamp.Ticks.ToString("X"));
            parameters.Add(eventData.UserName);

            var formatter = new BinaryFormatter();
            var ms = new MemoryStream();
            formatter.Serialize(ms, eventData.Properties);
            
            // The properties are binary-serialized, and those bytes are then read as UTF-16 text
            // so they can join the other string fields.
            string properties = Encoding.Unicode.GetString(ms.ToArray());

            parameters.Add(properties);

            // All fields are joined with a single separator character.
            return string.Join("\uECEC", parameters.ToArray());
        }
    }
}
