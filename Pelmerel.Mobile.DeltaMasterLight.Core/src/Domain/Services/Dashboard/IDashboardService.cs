using System;
using Pelmerel.Dashboard.Domain.QueryEngine.QueryService;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Model;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Dashboard;

/// <summary>
/// Represents a dashboard service, that makes API calls against a dashboard database.
/// </summary>
public interface IDashboardService: IDashboardQueryService, IDisposable
{
    /// <summary>
    /// True, if the API service is created for editing, false otherwise.
    /// </summary>
    bool IsEditable { get;  }

    /// <summary>
    /// lowercase code for the default language defined in the kpi_reporting_application table
    /// </summary>
    public string DefaultLanguage { get;  }

    /// <summary>
    /// File path of the dashboard database this service reads from.
    /// </summary>
    public string DatabasePath { get; }
}
