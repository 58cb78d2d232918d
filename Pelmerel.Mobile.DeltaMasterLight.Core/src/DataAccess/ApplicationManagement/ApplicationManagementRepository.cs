/*
 * Stores Application records through one DeltaAppContext and looks them up by server or as local
 * applications. Most public methods do all their work inside one lock on a per-instance object, so
 * calls on the same repository run one at a time. DeleteLocalApplication is the exception: it
 * looks up through GetLocalApplication and then locks again for the removal. Reads load the whole
 * Applications set into memory with ToArray and filter it there. An application whose
 * ServerSettingId is Guid.Empty counts as local; any other belongs to the server whose id it
 * carries.
 */
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.DataAccess.ApplicationManagement;

public class ApplicationManagementRepository(DeltaAppContext dbContext) :
    IApplicationManagementRepository
{
    readonly DeltaAppContext _dbContext =
        Guard.Against.Null(dbContext);

    /// <summary>
    /// Serializes context access across this instance's methods; being private, it cannot
    /// coordinate with other objects that use the same context.
    /// </summary>
    readonly object _lock = new();

    public void CreateOrUpdate(Application app)
    {
        Guard.Against.Null(app);

        lock (_lock)
        {
            // An empty Id marks a new record, which is added without any lookup.
            if (app.Id == Guid.Empty)
            {
                _dbContext.Add(app);
                _dbContext.SaveChanges();
                return;
            }

            // SingleOrDefault throws if more than one stored application has this Id. With no
            // match the code falls through to an insert, so an Id the store does not know is added
            // as given.
            var targetApp = _dbContext.Applications
                .ToArray()
                .SingleOrDefault(s => s.Id == app.Id);

            if (targetApp == null)
            {
                _dbContext.Add(app);
                _dbContext.SaveChanges();
                return;
            }

            // Copies every field except Id onto the tracked entity; e.g. setting ServerSettingId
            // to Guid.Empty here turns a server application into a local one.
            targetApp.Name = app.Name;
            targetApp.LastUpdateUtc = app.LastUpdateUtc;
            targetApp.DisplayOrder = app.DisplayOrder;
            targetApp.ServerSettingId = app.ServerSettingId;
            targetApp.ApplicationId = app.ApplicationId;

            _dbContext.Update(targetApp);
            _dbContext.SaveChanges();
        }
    }

    public IEnumerable<Application> GetApplicationsOfServer(Guid serverId)
    {
        lock (_lock)
        {
            return _dbContext.Applications
                .ToArray()
                .Where(a => a.ServerSettingId == serverId)
                .ToArray();
        }
    }

    public Application? GetApplicationOfServer(Guid serverId, Guid applicationId)
    {
        lock (_lock)
        {
            return _dbContext.Applications
                .ToArray()
                .SingleOrDefault(a => a.ServerSettingId == serverId && a.ApplicationId == applicationId);
        }
    }

    public void DeleteApplication(Application application)
    {
        Guard.Against.Null(application);

        lock (_lock)
        {
            // Matches on both ServerSettingId and Id, so an argument whose server differs from the
            // stored row removes nothing; no match returns silently.
            var targetApp = _dbContext.Applications
                .ToArray()
                .SingleOrDefault(a => a.ServerSettingId == application.ServerSettingId && a.Id == application.Id);

            if (targetApp == null)
            {
                return;
            }

            _dbContext.Applications.Remove(targetApp);

            _dbContext.SaveChanges();
        }
    }

    public IEnumerable<Application> GetLocalApplications()
    {
        lock (_lock)
        {
            return _dbContext.Applications
                .ToArray()
                .Where(a => a.ServerSettingId == Guid.Empty)
                .ToArray();
        }
    }

    public Application? GetLocalApplication(Guid applicationId)
    {
        lock (_lock)
        {
            return _dbContext.Applications
                .ToArray()
                .SingleOrDefault(a => a.ServerSettingId == Guid.Empty && a.ApplicationId == applicationId);
        }
    }

    public void DeleteLocalApplication(Guid applicationId)
    {
        // This lookup takes and releases the lock before the removal below locks again.
        var localApp = GetLocalApplication(applicationId);

        if (localApp == null)
        {
            return;
        }

        lock (_lock)
        {
            _dbContext.Applications.Remove(localApp);

            _dbContext.SaveChanges();
        }
    }

    public bool HasLocalApplicationWithName(string name)
    {
        Guard.Against.Null(name);

        lock (_lock)
        {
            // Names compare ignoring case under the invariant culture, so "Sales" matches "SALES";
            // a null argument is rejected by the guard above.
            return _dbContext.Applications
                .ToArray()
                .FirstOrDefault(a =>
                    string.Equals(a.Name, name, StringComparison.InvariantCultureIgnoreCase)) != null;
        }
    }
}
