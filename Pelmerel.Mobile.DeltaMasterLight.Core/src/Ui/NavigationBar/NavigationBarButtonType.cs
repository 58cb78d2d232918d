/*
 * Bit flags for navigation bar buttons, plus two combined groups.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.NavigationBar
{
    /// <summary>
    /// Navigation bar button type indicator.
    /// </summary>
    [Flags]
    public enum NavigationBarButtonType
    {
        None = 0x00,
        ApplicationManagement = 0x01,
        
        Edit = 0x02,
        Ok = 0x4,
        Cancel = 0x08,
        /// <summary>
        /// Evaluates to 0x01 | 0x10 = 0x11; Settings may be used here before its declaration.
        /// </summary>
        CommonButtons = ApplicationManagement | Settings,
        Settings = 0x010,
        Sparklines = 0x20,
        Share = 0x40,
        /// <summary>
        /// Evaluates to 0x20 | 0x40 | 0x11 = 0x71.
        /// </summary>
        DashboardButtons = Sparklines | Share | CommonButtons
    }
}
