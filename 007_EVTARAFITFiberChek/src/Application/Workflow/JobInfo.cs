using EVTARA.FIT.FiberChek.Properties;
using System;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// Provides job information to the UI.
    /// </summary>
    public class JobInfo
    {
        /// <summary>
        /// Gets the job UID.
        /// </summary>
        public Guid UID { get; internal set; }

        /// <summary>
        /// Gets the job name.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the job directory.
        /// </summary>
        public string Directory { get; internal set; }

        /// <summary>
        /// Gets the date the job was created.
        /// </summary>
        public DateTime Created { get; internal set; }

        /// <summary>
        /// Gets the date the job was last modified.
        /// </summary>
        public DateTime Modified { get; internal set; }

        /// <summary>
        /// Gets the test count in the job.
        /// </summary>
        public int TestCount { get; internal set; }

        /// <summary>
        /// Gets the name of the job definition when the last modify occurred.
        /// </summary>
        public string JobDefinition { get; internal set; }

        /// <summary>
        /// Gets whether the name of the job contains dateTime information only.
        /// </summary>
        public bool HasGeneratedName { get; internal set; }

        /// <summary>
        /// Gets or sets the version of the format of the FAST data.  Values will be from the <see cref="DatabaseFormatVersions"/> class.
        /// </summary>
        /// <value>
        /// The format version.
        /// </value>
        internal int FormatVersion { get; set; }
    }
}
