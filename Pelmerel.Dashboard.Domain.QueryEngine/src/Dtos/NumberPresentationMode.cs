/*
 * Number display modes numbered from one, so a default zero matches no member.
 */
namespace Pelmerel.Dashboard.Domain.QueryEngine.QueryService.Dtos;

public enum NumberPresentationMode
{
    Compact = 1,
    DetailedNoPelmerelNumbers = 2,
    Detailed = 3,
}
