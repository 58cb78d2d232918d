/*
 * View model for an about screen, with commands to close itself through the navigation service,
 * navigate to the EULA view model and open a privacy-policy page.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;

public class AboutVm : MvxViewModel
{
  private readonly IMvxNavigationService _navigationService;
  private IMvxAsyncCommand _showEulaCommand;
  private IMvxAsyncCommand _showPrivacyPolicyCommand;

  public IMvxAsyncCommand CloseCommand { get; }

  /// <summary>
  /// Each command is built on first read and cached in its field, so every binding gets the same
  /// instance.
  /// </summary>
  public IMvxAsyncCommand ShowEulaCommand
    => _showEulaCommand ??= new MvxAsyncCommand(async () =>
    {
      await _navigationService.Navigate<EulaVm>();
    });
  public IMvxAsyncCommand ShowPrivacyPolicyCommand
    => _showPrivacyPolicyCommand ??= new MvxAsyncCommand(ExecuteShowPrivacyPolicyAsync);

  public AboutVm(IMvxNavigationService navigationService)
  {
    _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));

    CloseCommand = new MvxAsyncCommand(async () =>
    {
      await _navigationService.Close(this);
    });
  }

  /// <summary>
  /// Opens the fixed address in the system browser through the MAUI Browser helper rather than
  /// through app navigation.
  /// </summary>
  private async Task ExecuteShowPrivacyPolicyAsync()
  {
    await Browser.OpenAsync("https://www.vendor.example/privacy-policy");
  }
}
