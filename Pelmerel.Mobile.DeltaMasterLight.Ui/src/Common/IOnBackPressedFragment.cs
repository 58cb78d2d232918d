/*
 * Declares a back-press hook that implementing fragments provide.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common;

public interface IOnBackPressedFragment
{
    void OnBackPressed();
}
