// Imported by the model snapshot and the RemoveMyDataEntry migration; the namespace holds no types.
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Core.DataAccess
{
}
