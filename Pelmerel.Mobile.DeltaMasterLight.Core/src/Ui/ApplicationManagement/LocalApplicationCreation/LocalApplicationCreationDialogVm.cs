/*
 * Runs the dialog for a new local application. Navigation creates it, the templates are loaded and
 * the first one is preselected, and then Prepare hands in the completion source the caller awaits.
 * The template and name setters re-evaluate whether OK is enabled. OK or Cancel closes the dialog
 * first and then completes the source, either with the chosen values or with IsOk false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement;
using Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.ApplicationManagement.Dtos;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement.LocalApplicationCreation;

/// <summary>
/// Asks for the template and the name of a new local application, and reports the answer through
/// the completion source it is given.
/// </summary>
public class LocalApplicationCreationDialogVm : MvxViewModel<TaskCompletionSource<LocalApplicationCreationDialogResult>>
{
    private readonly IMvxNavigationService _navigationService;

    /// <summary>
    /// Assigned in Prepare, which runs after construction; null! only silences the nullable check
    /// until then.
    /// </summary>
    private TaskCompletionSource<LocalApplicationCreationDialogResult> _taskCompletionSource = null!;

    private Template? _selectedTemplate;
    private string _applicationName = string.Empty;

    public LocalApplicationCreationDialogVm(IMvxNavigationService navigationService,
        IApplicationManagementService applicationManagementService)
    {
        _navigationService = Guard.Against.Null(navigationService);
        Guard.Against.Null(applicationManagementService);

        // The first template is preselected, so only a name is needed when there is one.
        Templates = applicationManagementService.GetTemplates().ToList();
        // This is null when the service returns no templates, which keeps OK disabled until a
        // template is picked.
        _selectedTemplate = Templates.FirstOrDefault();

        OkCommand = new MvxAsyncCommand(ExecuteOkAsync, CanExecuteOk);
        CancelCommand = new MvxAsyncCommand(ExecuteCancelAsync);
    }

    public IList<Template> Templates { get; }

    public Template? SelectedTemplate
    {
        get => _selectedTemplate;
        set
        {
            SetProperty(ref _selectedTemplate, value);
            // SetProperty stores the new value first, so the command's check sees the new
            // template.
            OkCommand.RaiseCanExecuteChanged();
        }
    }

    public string ApplicationName
    {
        get => _applicationName;
        set
        {
            SetProperty(ref _applicationName, value);
            OkCommand.RaiseCanExecuteChanged();
        }
    }

    public IMvxAsyncCommand OkCommand { get; }
    public IMvxAsyncCommand CancelCommand { get; }

    public override void Prepare(TaskCompletionSource<LocalApplicationCreationDialogResult> taskCompletionSource)
    {
        _taskCompletionSource = Guard.Against.Null(taskCompletionSource);
    }

    /// <summary>
    /// A template and a name that is not blank are needed.
    /// </summary>
    private bool CanExecuteOk()
    {
        return SelectedTemplate != null && !string.IsNullOrWhiteSpace(ApplicationName);
    }

    private async Task ExecuteOkAsync()
    {
        // Closing before completing means the awaiting caller resumes only after the dialog is
        // closed.
        await _navigationService.Close(this);

        // The name is passed untrimmed, exactly as typed.
        _taskCompletionSource.SetResult(new LocalApplicationCreationDialogResult
        {
            IsOk = true,
            ApplicationName = ApplicationName,
            SelectedTemplate = SelectedTemplate
        });
    }

    private async Task ExecuteCancelAsync()
    {
        await _navigationService.Close(this);

        // Cancel leaves the name and template of the result unset.
        _taskCompletionSource.SetResult(new LocalApplicationCreationDialogResult { IsOk = false });
    }
}
