namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Model;

public enum NumberPresentationMode
{
    /// <summary>
    /// Same names and numbers as the Dtos NumberPresentationMode, so a cast maps one to the other.
    /// </summary>
    Compact = 1,
    DetailedNoPelmerelNumbers = 2,
    Detailed = 3,

    /// <summary>
    /// The reader's name for the mode a stored 0 stands for: the first mode, Compact.
    /// </summary>
    OneKpiPerRowPluralAxis = Compact,
}
