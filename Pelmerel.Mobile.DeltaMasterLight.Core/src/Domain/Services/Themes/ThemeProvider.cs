/*
 * Manages the app's single custom theme. A theme arrives as a password-protected zip and is
 * extracted into the private Unzip folder. Its first JSON file is copied into the documents Themes
 * folder, replacing the previous file, and then Inbox and Unzip are emptied. LoadCurrentTheme
 * reads that file and the bundled default theme from resources, and fills the custom theme's unset
 * colours, images, font and indent from the default. ApplyThemeAsync and ResetThemeAsync both end
 * by raising ThemeChanged with a freshly merged theme.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Pelmerel.Mobile.Commons.Core.Device;
using Pelmerel.Mobile.Commons.Core.File;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Themes;

public class ThemeProvider : IThemeProvider
{
    #region Attributes

    /// <summary>
    /// This password is passed to the zip extraction for each imported archive.
    /// </summary>
    private const string ArchivePassword = "<theme-archive-password>";
    private const string JsonExtension = ".JSON";

    /// <summary>
    /// The same name serves as the resource folder that holds the bundled default theme.
    /// </summary>
    public const string ThemesFolderName = "Themes";
    private const string InboxFolderName = "Inbox";
    private const string UnzipFolderName = "Unzip";

    private const string DefaultThemeName = "DefaultTheme";

    private readonly IFileStore _fileStore;

    private readonly string _themesFolder;
    private readonly string _inboxFolder;
    private readonly string _unzipFolder;

    private readonly ILogger _logger;

    private readonly DeviceInfo _deviceInfo;

    #endregion

    #region Constructor

    public ThemeProvider(IFileStore fileStore, DeviceInfo deviceInfo, ILogger<ThemeProvider> logger)
    {
        _fileStore = Guard.Against.Null(fileStore);
        _deviceInfo = Guard.Against.Null(deviceInfo);
        _logger = Guard.Against.Null(logger);

        _themesFolder = fileStore.GetFullPath(FolderType.Documents, ThemesFolderName);
        _inboxFolder = fileStore.GetFullPath(FolderType.Private, InboxFolderName);
        _unzipFolder = fileStore.GetFullPath(FolderType.Private, UnzipFolderName);
    }

    #endregion

    public async Task ResetThemeAsync()
    {
        // With the folder emptied, no custom theme file is found, so the reload falls back
        // entirely to the default theme.
        _fileStore.TryCleanDirectory(_themesFolder);
        await ApplyThemeAsync();
    }

    public async Task ApplyThemeAsync(string file = null)
    {
        // With no file, only the reload and the event happen, which re-announces the current
        // theme.
        if (!string.IsNullOrWhiteSpace(file))
        {
            await ImportThemeAsync(file);
        }

        // The theme is loaded from disk after any import, so listeners get the result of that
        // import.
        ThemeChanged?.Invoke(this, new ThemeChangedEventArgs(LoadCurrentTheme()));
    }

    public async Task ImportThemeAsync(string file)
    {
        if (string.IsNullOrWhiteSpace(file))
        {
            throw new ArgumentNullException(nameof(file));
        }

        // If extraction fails, source is null and Path.GetFileName returns null. The next line
        // then throws ArgumentNullException before the Themes folder is touched.
        string source = await ExtractThemeFileFromArchiveAsync(file);
        string target = Path.Combine(_themesFolder, Path.GetFileName(source) ?? throw new ArgumentNullException("unzippedTheme"));

        // The folder is emptied before the copy so that only one custom theme file remains;
        // loading takes the first JSON file it finds.
        _fileStore.TryCleanDirectory(_themesFolder);
        _fileStore.TryCopy(source, target, overwrite: true);

        // Inbox and Unzip are cleared only after the copy; if an earlier step throws, they are
        // left as they are.
        _fileStore.TryCleanDirectory(_inboxFolder);
        _fileStore.TryCleanDirectory(_unzipFolder);
    }

    private async Task<string> ExtractThemeFileFromArchiveAsync(string file)
    {
        // The unzip runs on a thread-pool thread so it does not block the caller's thread.
        UnzipResult result = await Task.Run(() => _fileStore.ExtractZip(file, ArchivePassword, _unzipFolder));

        if (result != UnzipResult.Success)
        {
            _logger.LogWarning("Could not extract theme from archive ({Result})", result);
            return null;
        }
                
        // Only the first JSON file is used; the result is null if there is none.
        return _fileStore.GetFiles(_unzipFolder, JsonExtension).FirstOrDefault();
    }

    public Theme LoadCurrentTheme()
    {
        string themeFile = _fileStore.GetFiles(_themesFolder, JsonExtension).FirstOrDefault(file => !file.StartsWith(DefaultThemeName));

        string defaultThemeFile = _fileStore.GetFilesFromResources(JsonExtension, ThemesFolderName).FirstOrDefault();
        Theme defaultTheme = DeserializeTheme(defaultThemeFile);
        // A null path gives an empty Theme, so with no custom file every field below is filled
        // from the default.
        Theme theme = DeserializeTheme(themeFile);

        // Each unset field (null, Color.Empty or zero) comes from the default theme, so a custom
        // file only needs to contain what it changes.
        if (theme.BackgroundImage == null) theme.BackgroundImage = defaultTheme.BackgroundImage;
        if (theme.BarCustomLogo == null) theme.BarCustomLogo = defaultTheme.BarCustomLogo;
        if (theme.DashboardTitleFontColor == Color.Empty) theme.DashboardTitleFontColor = defaultTheme.DashboardTitleFontColor;
        if (theme.PositiveMinColor == Color.Empty) theme.PositiveMinColor = defaultTheme.PositiveMinColor;
        if (theme.PositiveMaxColor == Color.Empty) theme.PositiveMaxColor = defaultTheme.PositiveMaxColor;
        if (theme.NegativeMinColor == Color.Empty) theme.NegativeMinColor = defaultTheme.NegativeMinColor;
        if (theme.NegativeMaxColor == Color.Empty) theme.NegativeMaxColor = defaultTheme.NegativeMaxColor;
        if (theme.BarBorderColor == Color.Empty) theme.BarBorderColor = defaultTheme.BarBorderColor;
        if (theme.BackgroundColor == Color.Empty) theme.BackgroundColor = defaultTheme.BackgroundColor;
        // The bar logo colour depends on the device. Phones reuse the default background logo
        // colour; other idioms use the UI default font colour.
        if (theme.BarDeltaAppLogoColor == Color.Empty) theme.BarDeltaAppLogoColor = _deviceInfo.Idiom == DeviceIdiom.Phone ? defaultTheme.BackgroundDeltaAppLogoColor : Ui.Ui.DefaultFontColor;
        if (theme.BackgroundDeltaAppLogoColor == Color.Empty) theme.BackgroundDeltaAppLogoColor = defaultTheme.BackgroundDeltaAppLogoColor;
        if (theme.BarButtonColor == Color.Empty) theme.BarButtonColor = defaultTheme.BarButtonColor;
        // The status and navigation bar backgrounds take the custom bar background first, so a
        // theme that sets only BarBackgroundColor colours all three bars alike. The default is
        // used only when that is also empty.
        if (theme.StatusBarBackgroundColor == Color.Empty) theme.StatusBarBackgroundColor = theme.BarBackgroundColor != Color.Empty ? theme.BarBackgroundColor : defaultTheme.StatusBarBackgroundColor;
        if (theme.NavigationBarBackgroundColor == Color.Empty) theme.NavigationBarBackgroundColor = theme.BarBackgroundColor != Color.Empty ? theme.BarBackgroundColor : defaultTheme.NavigationBarBackgroundColor;
        // A zero indent becomes 20, so an explicit zero in the file is not kept.
        if (theme.BarCustomLogoLeftIndent == 0) theme.BarCustomLogoLeftIndent = 20;

        if (theme.CustomFont == null) theme.CustomFont = defaultTheme.CustomFont;

        return theme;
    }

    private Theme DeserializeTheme(string themeFile)
    {
        // The method starts from an empty Theme. A blank path, a read or parse error, or a JSON
        // null therefore all return an empty theme, never null, which the merge relies on.
        Theme theme = new Theme();

        try
        {
            if (!string.IsNullOrWhiteSpace(themeFile))
            {
                using (var reader = new StreamReader(themeFile))
                {
                    // Colour values are read through ColorJsonConverter.
                    theme = JsonConvert.DeserializeObject<Theme>(reader.ReadToEnd(), new ColorJsonConverter()) ?? new Theme();
                }
            }
        }
        catch (Exception ex)
        {
            // The error is only logged, and the caller then merges an empty theme with the
            // default.
            _logger.LogError(ex, "Could not deserialize theme.");
        }

        return theme;
    }

    public event Action<IThemeProvider, ThemeChangedEventArgs> ThemeChanged;
}
