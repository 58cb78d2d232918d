/*
 * Holds the background image bytes and the logo color for the dashboard screen.
 * DashboardsVm.OnThemeChanged fills both, and SetProperty raises a notification only when the new
 * value differs.
 */
using MvvmCross.ViewModels;
using System.Drawing;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui
{
    public class BackgroundVm : MvxViewModel
    {
        private byte[] _backgroundImage;
        private Color _deltaAppLogoColor;

        public byte[] BackgroundImage
        {
            get => _backgroundImage;
            set => SetProperty(ref _backgroundImage, value);
        }

        public Color DeltaAppLogoColor
        {
            get => _deltaAppLogoColor;
            set => SetProperty(ref _deltaAppLogoColor, value);
        }
    }
}
