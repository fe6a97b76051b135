/*
 * Exposes source-control facts about the build as compile-time constants, so code can read the
 * branch, commit, dirty flag and version parts without touching the repository at run time.
 */
using System;

internal class ThisAssembly
{
    public static class Git
    {
        public const Boolean IsDirty = false;
        /// <summary>
        /// Text twin of IsDirty; nothing links the two constants, so a change to one must be
        /// matched in the other by hand.
        /// </summary>
        public const string IsDirtyString = "false";
        public const string RepositoryUrl = "ssh://src.vendorhost.example:2222/vendorteam/comtrade_viewer.git";
        public const string Branch = "master";
        public const string Commit = "99d2081";
        public const string Sha = "99d2081a6151ef3d32a1f5693ad3f2fe22ccce82";
        public const string CommitDate = "2024-09-09T20:37:20+03:00";
        public const string Commits = "19";
        public const string Tag = "";
        public const string BaseTag = "";

        public static class BaseVersion
        {
            public const string Major = "0";
            public const string Minor = "0";
            public const string Patch = "0";
        }

        /// <summary>
        /// Every version part here is a string, so callers must parse them before comparing or
        /// adding.
        /// </summary>
        public static class SemVer
        {
            public const string Major = "0";
            public const string Minor = "0";
            public const string Patch = "19";
            public const string Label = "";
            public const string DashLabel = "";
            public const string Source = "Default";
        }
    }
}
