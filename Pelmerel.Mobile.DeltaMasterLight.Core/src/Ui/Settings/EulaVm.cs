/*
 * Loads the licence text when the view model initializes. It asks the file store for the resource
 * files with the text extension in the Eula folder, takes the first one and reads it into
 * EulaText. A close command removes the screen through navigation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Mobile.Commons.Core.File;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Settings;

/// <summary>
/// Shows the licence agreement, a text file bundled with the app in the "Eula" resource folder.
/// </summary>
public class EulaVm : MvxViewModel
{
  public const string EulaFolderName = "Eula";
  /// <summary>
  /// Passed with the folder name to pick the resource files; if several match, only the first one
  /// returned is read.
  /// </summary>
  private const string TextExtension = ".TXT";

  private readonly IMvxNavigationService _navigationService;
  private readonly IFileStore _fileStore;
  private string _eulaText = string.Empty;

  public IMvxAsyncCommand CloseCommand { get; }

  public string EulaText
  {
    get => _eulaText;
    private set => SetProperty(ref _eulaText, value);
  }

  public EulaVm(IMvxNavigationService navigationService, IFileStore fileStore)
  {
    _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
    _fileStore = fileStore ?? throw new ArgumentNullException(nameof(fileStore));

    CloseCommand = new MvxAsyncCommand(async () =>
    {
      await _navigationService.Close(this);
    });
  }

  public override async Task Initialize()
  {
    await base.Initialize();

    // Without a bundled file the text stays empty.
    var eulaFile = _fileStore.GetFilesFromResources(TextExtension, EulaFolderName).FirstOrDefault();
    if (eulaFile != null)
    {
      // A null read result becomes an empty string, so EulaText stays non-null for the binding.
      EulaText = await _fileStore.ReadAllTextAsync(eulaFile) ?? string.Empty;
    }
  }
}
