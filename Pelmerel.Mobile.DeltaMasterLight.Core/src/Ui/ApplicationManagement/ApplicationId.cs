/*
 * Identifies an application by a server GUID plus an app GUID, with value equality and hashing
 * over both, so equal pairs match in dictionaries and through ==.
 */
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement
{
    public class ApplicationId : IEquatable<ApplicationId>
    {
        public Guid ServerId { get; }

        public Guid AppId { get; }

        /// <summary>
        /// An empty server id marks an application with no server; any other value ties it to one.
        /// </summary>
        public bool IsServerApplication => ServerId != Guid.Empty;

        /// <summary>
        /// Leaves ServerId empty, so IsServerApplication is false.
        /// </summary>
        public ApplicationId(Guid appId)
            : this(Guid.Empty, appId)
        {
        }

        public ApplicationId(Guid serverId, Guid appId)
        {
            ServerId = serverId;
            AppId = appId;
        }

        public bool Equals(ApplicationId other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (ServerId.Equals(other.ServerId))
                return AppId.Equals(other.AppId);

            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Because the type must match exactly, an instance of a derived class never equals one
            // here.
            if (obj.GetType() != typeof(ApplicationId))
                return false;

            return Equals((ApplicationId) obj);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 before the xor makes swapped pairs such as (a, b) and (b, a)
            // usually hash differently.
            return (ServerId.GetHashCode() * 397) ^ AppId.GetHashCode();
        }

        public static bool operator ==(ApplicationId left, ApplicationId right)
        {
            // The static object.Equals treats two nulls as equal and one null as unequal, and
            // otherwise calls Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(ApplicationId left, ApplicationId right)
        {
            return !Equals(left, right);
        }
    }
}
