/*
 * Base type for the CRM exceptions, whose subclasses supply preset or formatted messages; its
 * constructors only forward to Exception, and the protected serialization constructor lets this
 * Serializable type be rebuilt from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace SyriBex.MiroRenExceptions
{
    /// <summary>
    /// Base miroren sugar exception 
    /// </summary>
    [Serializable]
    public class SugarException: Exception
    {
        public SugarException()
        {
        }

        public SugarException(string message) : base(message)
        {
        }

        public SugarException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SugarException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
