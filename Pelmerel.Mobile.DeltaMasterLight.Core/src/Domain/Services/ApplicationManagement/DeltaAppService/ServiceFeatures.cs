using System;
using System.Collections.Generic;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.DeltaAppService
{
    /// <summary>
    /// Captures the service feature set for a specific DeltaMasterServer instance.
    /// </summary>
    public class ServiceFeatures
    {
        /// <summary>
        /// Lowest server version that provides each feature, e.g. chunked download needs 1.6 or
        /// later. A feature missing here is never reported as supported.
        /// </summary>
        private static readonly IDictionary<ServiceFeature, Version> FeatureVersions = new Dictionary<ServiceFeature, Version>
        {
            { ServiceFeature.Initial, new Version(1, 0) },
            { ServiceFeature.UrlApplication, new Version(1, 1) },
            { ServiceFeature.ChunkedDownload, new Version(1, 6) }
        };

        ///<summary>
        /// Version of the server.
        ///</summary>
        public Version Version { get; }
        ///<summary>
        /// Minimum version of consumers of the service.
        ///</summary>
        public Version MinApiVersion { get; }
        ///<summary>
        /// Maximum version of consumers of the service.
        ///</summary>
        public Version MaxApiVersion { get; }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="version">Version of the server.</param>
        /// <param name="minApiVersion">Minimum version of consumers of the service.</param>
        /// <param name="maxApiVersion">Maximum version of consumers of the service.</param>
        public ServiceFeatures(Version version, Version minApiVersion, Version maxApiVersion)
        {
            Version = version ?? throw new ArgumentNullException(nameof(version));
            MinApiVersion = minApiVersion ?? throw new ArgumentNullException(nameof(minApiVersion));
            MaxApiVersion = maxApiVersion ?? throw new ArgumentNullException(nameof(maxApiVersion));
        }

        /// <summary>
        /// Returns whether the specified feature is supported.
        /// </summary>
        /// <param name="feature">The feature in question.</param>
        /// <returns>True, if the feature is supported, false otherwise.</returns>
        public bool IsFeatureSupported(ServiceFeature feature)
        {
            // The server version must lie in the half-open range [MinApiVersion, MaxApiVersion)
            // and be at least the feature's version. Example: with bounds 1.0 and 2.0, server 1.5
            // supports UrlApplication (1.1) but not ChunkedDownload (1.6), and server 2.0 supports
            // nothing. Note that Version(1, 6) has no build part, so it compares lower than 1.6.0.
            return MinApiVersion <= Version && Version < MaxApiVersion
                && FeatureVersions.ContainsKey(feature) && FeatureVersions[feature] <= Version;
        }
    }
}
