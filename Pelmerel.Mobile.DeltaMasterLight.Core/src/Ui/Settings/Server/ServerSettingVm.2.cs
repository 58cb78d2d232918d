using Pelmerel.Mobile.DeltaMasterLight.Core.Extensions;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings.Server
{
    public partial class ServerSettingVm
    {
        /// <summary>
        /// Saving maps the auth type with Value, so it needs a valid host that has been probed.
        /// </summary>
        private bool CanSave()
        {
            return _hostItem.Text.IsValidHost() && _serverAuthType != null;
        }

        /// <summary>
        /// The test maps the same values as saving, so it has the same precondition.
        /// </summary>
        private bool CanTestConnection(SelectableLabelItemVm vm)
        {
            return CanSave();
        }
    }
}
