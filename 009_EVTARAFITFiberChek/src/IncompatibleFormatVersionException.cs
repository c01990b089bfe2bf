using System;

namespace EVTARA.FIT.FiberChek
{
    /// <summary>
    /// The exception that is thrown when attempting to read an incompatible serialization format.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class IncompatibleFormatVersionException : Exception
    {
        string _message;

        /// <summary>
        /// Creates a new instance of the <c>IncompatibleFormatVersionException</c>.
        /// </summary>
        /// <param name="curVersion">The current version of the reading library.</param>
        /// <param name="incompatibleVersion">The incompatible version of the object being read.</param>
        public IncompatibleFormatVersionException(Version curVersion, Version incompatibleVersion)
            : this(null, curVersion, incompatibleVersion)
        {
        }

        /// <summary>
        /// Creates a new instance of the <c>IncompatibleFormatVersionException</c>.
        /// </summary>
        /// <param name="objectType">The formatted type that the version relates to.</param>
        /// <param name="curVersion">The current version of the reading library.</param>
        /// <param name="incompatibleVersion">The incompatible version of the object being read.</param>
        public IncompatibleFormatVersionException(Type objectType, Version curVersion, Version incompatibleVersion)
        {
            this.FormattedType = objectType;
            this.CurrentVersion = curVersion;
            this.IncompatibleVersion = incompatibleVersion;
            _message = "Formatted Type: " + this.FormattedType + ", Current Version: " + this.CurrentVersion + ", Incompatible Version: " + this.IncompatibleVersion;
        }

        /// <summary>
        /// Gets the formatted type that the version related to.
        /// </summary>
        public Type FormattedType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the current version if the reading object.
        /// </summary>
        public Version CurrentVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the object version that the reading object is unable to read.
        /// </summary>
        public Version IncompatibleVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the message that describes the current exception.
        /// </summary>
        public override string Message
        {
            get
            {
                return _message;
            }
        }
    }
}
