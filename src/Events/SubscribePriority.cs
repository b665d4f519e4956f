namespace Events
{
    /// <summary>
    /// Order in which EventDispatcher runs the handlers of one event: a higher value runs first.
    /// </summary>
    public enum SubscribePriority
    {
        Normal = 0
    }
}
