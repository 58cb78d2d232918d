/*
 * Status of a model import: Ok, or NoModelFound.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

public enum ModelImportStatus
{
    Ok, NoModelFound
}
