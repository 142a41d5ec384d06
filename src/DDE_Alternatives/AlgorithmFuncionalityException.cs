/*
 * Serializable exception type with the three usual constructors: none, a message, or a message
 * with a wrapped cause.
 */
using System;

namespace DDE_Alternatives
{
    [Serializable]
    class AlgorithmFuncionalityException : Exception
    {
        public AlgorithmFuncionalityException() { }
        public AlgorithmFuncionalityException(string message) : base(message) { }
        /// <summary>
        /// The wrapped cause is exposed to callers as InnerException.
        /// </summary>
        public AlgorithmFuncionalityException(string message, Exception inner) : base(message, inner) { }
    }
}
