/*
 * Gives the paths of the Program Files and Desktop folders, asked of Environment on each read, so
 * they follow the running user and platform.
 */
using System;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// The system's special folders.
    /// </summary>
    public static class Folders
    {
        public static string ProgramFiles
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles); }
        }

        public static string Desktop
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Desktop); }
        }
    }
}
