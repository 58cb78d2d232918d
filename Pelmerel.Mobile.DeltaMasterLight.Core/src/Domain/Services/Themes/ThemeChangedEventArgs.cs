/*
 * Event arguments that pass a Theme to handlers; the constructor rejects a null theme.
 */
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Domain.Services.Themes;

public class ThemeChangedEventArgs : EventArgs
{
    public ThemeChangedEventArgs(Theme theme)
    {
        this.Theme = theme ?? throw new ArgumentNullException(nameof(theme));
    }

    public Theme Theme { get; }
}
