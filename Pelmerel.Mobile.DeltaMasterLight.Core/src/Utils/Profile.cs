/*
 * Three profiles: development, ad hoc distribution and App Store distribution.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Utils
{
    public enum Profile
    {
        Development,
        AdHocDistribution,
        AppStoreDistribution
    }
}
