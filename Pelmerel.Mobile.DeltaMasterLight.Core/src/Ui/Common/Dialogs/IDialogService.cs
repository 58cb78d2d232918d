using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.ApplicationManagement.LocalApplicationCreation;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common.Dialogs.Password;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common.Dialogs;

/// <summary>
/// Interface for a service to handle dialogs efficiently. Usually a XF platform renderer is doing 
/// the navigation that usually require the complete system. 
/// </summary>
public interface IDialogService
{
    /// <summary>
    /// Show a password dialog that asks for an optional password and an optional checkbox.
    /// </summary>
    /// <param name="title">The title of the dialog.</param>
    /// <param name="message">The asking message.</param>
    /// <param name="hasCheckbox">Flag if the dialog has a checkbox.</param>
    /// <param name="checkboxText">The text of the checkbox, if there is one.</param>
    /// <returns>The task with the password dialog result.</returns>
    Task<PasswordDialogResult> ShowPasswordDialogAsync(string? title, string? message, bool hasCheckbox, string? checkboxText);

    /// <summary>
    /// Shows a dialog asking for the username and password.
    /// </summary>
    /// <returns>The resulted login data.</returns>
    Task<LocalApplicationCreationDialogResult> ShowLocalApplicationCreationDialogAsync();
}
