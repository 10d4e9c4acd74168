/*
 * Plain exception type with the standard constructors, each passing its arguments to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace TorleLix.Common
{
    public class FightSimException : Exception
    {
        public FightSimException()
        {
        }

        public FightSimException(string message)
            : base(message)
        {
        }

        public FightSimException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, which rebuilds the exception from SerializationInfo through
        /// the base class.
        /// </summary>
        protected FightSimException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
