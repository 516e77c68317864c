namespace Syrilix.SharePoint.UI.Administration.Lists.TimerJob
{
    /// <summary>
    /// The outcome of one background update of a list: its result message and how long it ran.
    /// </summary>
    public class TimerJobResult
    {
        /// <summary>
        /// The update's result text, or the error message of a failed run.
        /// </summary>
        public string ResultMessage { get; private set; }

        /// <summary>
        /// The run's duration in whole seconds.
        /// </summary>
        public int Duration { get; private set; }

        /// <summary>
        /// A result with no message and no duration, for a run that has not finished.
        /// </summary>
        public TimerJobResult() : this(string.Empty, 0) { }

        /// <summary>
        /// A result with the given message and duration in whole seconds.
        /// </summary>
        public TimerJobResult(string resultMessage, int duration)
        {
            ResultMessage = resultMessage;
            Duration = duration;
        }
    }
}
