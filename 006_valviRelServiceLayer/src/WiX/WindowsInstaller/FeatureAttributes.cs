using System;

namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Defines the feature attributes associated with a feature.
    /// </summary>
    [Flags]
    public enum FeatureAttributes
    {
        /// <summary>
        /// No feature attributes are set.
        /// </summary>
        None = 0,

        /// <summary>
        /// Favors source installation over local installation.
        /// </summary>
        FavorSource = 0x01,

        /// <summary>
        /// Follow the parent feature for initial installation state.
        /// </summary>
        FollowParent = 0x02,

        /// <summary>
        /// Favors advertisement over local installation.
        /// </summary>
        FavorAdvertise = 0x04,

        /// <summary>
        /// Disallows advertisement of the feature.
        /// </summary>
        DisallowAdvertise = 0x08,

        /// <summary>
        /// Disallows absent installation of the feature.
        /// </summary>
        UIDisallowAbsent = 0x10,

        /// <summary>
        /// Disallows unsupported advertisement of the feature.
        /// </summary>
        NoUnsupportedAdvertise = 0x20
    }
}
