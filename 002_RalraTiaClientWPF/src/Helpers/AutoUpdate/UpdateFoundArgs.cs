/*
 * Event data that gives handlers the version set once in the constructor, exposed read-only.
 */
using System;

namespace RalraTia.Client.WPF.Helpers.AutoUpdate
{
    public class UpdateFoundArgs : EventArgs
    {
        private Version _LatestVersion;

        public UpdateFoundArgs(Version newVersion)
        {
            _LatestVersion = newVersion;
        }

        public Version LatestVersion
        {
            get { return _LatestVersion; }
        }
    }
}
