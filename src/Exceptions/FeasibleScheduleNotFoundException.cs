using System;

namespace SchedulingWithAlternatives.Exceptions
{
    /// <summary>
    /// Exception that is fired whenever a feasible schedule cannot be found
    /// </summary>
    [Serializable]
    class FeasibleScheduleNotFoundException : ApplicationException
    {
        public FeasibleScheduleNotFoundException() { }
        public FeasibleScheduleNotFoundException(string message) : base(message) { }
        public FeasibleScheduleNotFoundException(string message, Exception inner) : base(message, inner) { }
    }
}
