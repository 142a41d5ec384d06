using System;

namespace SchedulingWithAlternatives.Exceptions
{
    /// <summary>
    /// Internal exception which should not occur. It is reserved to situations
    /// when the neglection of a resource constraint could not guarantee on a temporal
    /// ordering of selected activities
    /// </summary>
    [Serializable()]
    class TopologyOrderingNotFoundException : ApplicationException
    {
        public TopologyOrderingNotFoundException() : base() { }
        public TopologyOrderingNotFoundException(string message) : base(message) { }
        /// <summary>
        /// Keeps the causing exception as InnerException, so its stack trace stays available to
        /// whoever catches this.
        /// </summary>
        public TopologyOrderingNotFoundException(string message, Exception inner) : base(message, inner) { }
    }
}
