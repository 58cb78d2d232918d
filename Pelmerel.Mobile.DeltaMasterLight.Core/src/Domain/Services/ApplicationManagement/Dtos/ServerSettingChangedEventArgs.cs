using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos
{
    ///<summary>
    /// Specifies the change that occured for a server setting.
    ///</summary>
    public class ServerSettingChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Identifies the affected server setting.
        /// </summary>
        public Guid ServerId { get; }
        /// <summary>
        /// Kind of change made to that server setting.
        /// </summary>
        public ServerSettingChange Change { get; }

        public ServerSettingChangedEventArgs(Guid serverId, ServerSettingChange change)
        {
            ServerId = serverId;
            Change = change;
        }

    }
}
