namespace Events
{
    /// <summary>
    /// The parameters that EventDispatcher.Send was given, in order.
    /// </summary>
    public class EventInfo
    {
        private readonly object[] parameters;

        public EventInfo(object[] parameters)
        {
            this.parameters = parameters;
        }

        public object GetParameter(int index)
        {
            return parameters[index];
        }
    }
}
