namespace TMPro
{
    /// <summary>
    /// None is 0, so an unset caret position is None.
    /// </summary>
    public enum CaretPosition { None, Left, Right }

    /// <summary>
    /// List of event types that are available for profiling (Not fully integrate at this stage and might be subject to change).
    /// </summary>
    public enum Compute_DistanceTransform_EventTypes { Processing, Completed }
}
