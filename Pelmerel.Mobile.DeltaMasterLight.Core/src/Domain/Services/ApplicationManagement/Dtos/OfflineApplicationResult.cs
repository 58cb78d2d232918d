using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos
{
    /// <summary>
    /// Represents the result and some infos of an offline application request.
    /// </summary>
    public class OfflineApplicationResult
    {
        /// <summary>
        /// The result of the offline application request.
        /// </summary>
        public RequestResult Result { get; }

        /// <summary>
        /// The full path to the downloaded *.DB file.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Returns whether the application had an update.
        /// </summary>
        public bool IsUpdated => NewLastUpdateUtc.HasValue;

        /// <summary>
        /// For successful requests, gets the new last update of the application, which was provided by the server.
        /// </summary>
        public DateTime? NewLastUpdateUtc { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineApplicationResult"/> class.
        /// </summary>
        /// <param name="result">The result of the offline application request.</param>
        /// <param name="path">The full path to the downloaded *.DB file.</param>
        /// <param name="newLastUpdateUtc">The new last update of the application, which was provided by the server.</param>
        public OfflineApplicationResult(RequestResult result, string path, DateTime? newLastUpdateUtc)
        {
            // All values are set once here and exposed read-only.
            Result = result;
            Path = path;
            NewLastUpdateUtc = newLastUpdateUtc;
        }
    }
}
