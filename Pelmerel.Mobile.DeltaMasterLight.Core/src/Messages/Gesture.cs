namespace Pelmerel.Mobile.DeltaMasterLight.Core.Messages;

/// <summary>
/// The gesture type of a message for contained actions.
/// </summary>
public enum Gesture
{
    /// <summary>
    /// Selection and Swipe are direct gestures. The Sort values carry a sort request in the
    /// message.
    /// </summary>
    Selection, 
    Swipe, 
    Extend, 
    SortByStructure,
    SortByInformationValue,
    SortByDeviationValue
}
