namespace Pelmerel.Mobile.DeltaMasterLight.Core.Utils
{
    /// <summary>
    /// This is an ugly globally accessible class to store compiler flags.
    /// It is needed in Core, because build flags are always set per target project,
    /// and are not visible to other projects.
    /// </summary>
    public static class BuildConfiguration
    {
        /// <summary>
        /// Defaults to release behaviour; the platform project is expected to overwrite these at
        /// launch.
        /// </summary>
        public static bool Debug = false;
        public static Profile Profile = Profile.AppStoreDistribution;
    }
}
