/*
 * Holds the status bar's colors and its optional custom logo with size and indent. DashboardsVm
 * copies these values from the active theme.
 */
using MvvmCross.ViewModels;
using System.Drawing;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui
{
    public class StatusBarVm : MvxViewModel
    {
        private Color _backgroundColor;
        private Color _barDeltaAppLogoColor;
        private byte[] _customLogoImage;
        private int _customLogoWidthConstant;
        private int _customLogoHeightConstant;
        private int _customLogoLeftIndentConstant;

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => SetProperty(ref _backgroundColor, value);
        }

        public Color BarDeltaAppLogoColor
        {
            get => _barDeltaAppLogoColor;
            set => SetProperty(ref _barDeltaAppLogoColor, value);
        }

        public byte[] CustomLogoImage
        {
            get => _customLogoImage;
            set
            {
                SetProperty(ref _customLogoImage, value);
                // HasCustomLogo follows the image: null or an empty array gives false, and any
                // content gives true. It is reassigned even when SetProperty saw the same array.
                HasCustomLogo = value != null && value.Length > 0;
            }
        }

        public int CustomLogoWidthConstant
        {
            get => _customLogoWidthConstant;
            set => SetProperty(ref _customLogoWidthConstant, value);
        }

        public int CustomLogoHeightConstant
        {
            get => _customLogoHeightConstant;
            set => SetProperty(ref _customLogoHeightConstant, value);
        }

        public int CustomLogoLeftIndentConstant
        {
            get => _customLogoLeftIndentConstant;
            set => SetProperty(ref _customLogoLeftIndentConstant, value);
        }

        public bool HasCustomLogo
        {
            get => _hasCustomLogo;
            set => SetProperty(ref _hasCustomLogo, value);
        }

        /// <summary>
        /// Starts true, so before CustomLogoImage is first assigned the bar reports a custom logo.
        /// The first assignment, even of null, sets it correctly.
        /// </summary>
        private bool _hasCustomLogo = true;
    }
}
