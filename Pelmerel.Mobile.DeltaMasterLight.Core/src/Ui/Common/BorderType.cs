namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.Common
{
    /// <summary>
    /// Border type indicator.
    /// </summary>
    [Flags]
    public enum BorderType
    {
        /// <summary>
        /// All borders
        /// </summary>
        All = Left | Top | Right | Bottom,

        /// <summary>
        /// Left border
        /// </summary>
        Left = 0x01,

        /// <summary>
        /// Top border
        /// </summary>
        Top = 0x02,

        /// <summary>
        /// Right border
        /// </summary>
        Right = 0x04,

        /// <summary>
        /// Bottom border
        /// </summary>
        Bottom = 0x08,

        /// <summary>
        /// No border
        /// </summary>
        None = 0x00
    }
}
