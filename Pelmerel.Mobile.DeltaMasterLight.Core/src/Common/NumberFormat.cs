namespace Pelmerel.Mobile.DeltaMasterLight.Core.Common;

/// <summary>
/// The formats ValueFormatter writes a number in.
/// </summary>
public enum NumberFormat
{
    CompactWithWords,
    Detailed,
    WithDecimal,
    WithoutDecimal,
}
