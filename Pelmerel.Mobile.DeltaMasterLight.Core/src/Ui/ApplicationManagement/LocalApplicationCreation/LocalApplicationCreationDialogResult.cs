/*
 * Carries the outcome of the local application creation dialog: whether it was confirmed, the
 * entered name and the chosen template.
 */
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement.LocalApplicationCreation
{
    public class LocalApplicationCreationDialogResult
    {
        public bool IsOk { get; set; }

        public string? ApplicationName { get; set; }

        public Template? SelectedTemplate { get; set; }
    }
}
