// Stand-in for the DAL's ItpIIBaseException, the base of the debugger layer's exceptions.
using System;
using System.Runtime.Serialization;

namespace Intel.DAL.Common.BaseException
{
    [Serializable]
    public class ItpIIBaseException : Exception
    {
        public ItpIIBaseException(string msg) : base(msg) { }
        public ItpIIBaseException(string msg, Exception innerException) : base(msg, innerException) { }
        protected ItpIIBaseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
