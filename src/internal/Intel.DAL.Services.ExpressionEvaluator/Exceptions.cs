/*
 * Defines the evaluator's exception family. All of them derive from
 * ExpressionEvaluatorBaseException, so callers can catch that one type. Each class has a default
 * message for when no text is given. The conversion exception builds a "From: X To: Y" message
 * from type names. Each class keeps the protected serialization constructor that [Serializable]
 * deserialization needs.
 */
using System;
using System.Runtime.Serialization;

using Intel.DAL.Common.BaseException;

namespace Intel.DAL.Services.ExpressionEvaluator
{
    /// <summary>
    /// Base Exceptions Class for ExpressionEvaluator Service Component
    /// </summary>
    [Serializable]
    public class ExpressionEvaluatorBaseException : ItpIIBaseException
    {
        /// <summary>
        /// Prefixes the inner message with "ExpressionEvaluator: ". Reading Message from a null
        /// inner exception throws a NullReferenceException.
        /// </summary>
        public ExpressionEvaluatorBaseException(Exception innerException)
            : base(@"ExpressionEvaluator: " + innerException.Message, innerException)
        { }
        public ExpressionEvaluatorBaseException(string msg) : base(msg) { }
        /// <summary>
        /// The inner message is appended straight after msg, so any spacing between them must be
        /// part of msg.
        /// </summary>
        public ExpressionEvaluatorBaseException(string msg, Exception innerException)
         : base(msg + innerException.Message, innerException) { }
        protected ExpressionEvaluatorBaseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class EvaluatorBadSymbolException : ExpressionEvaluatorBaseException
    {
        protected EvaluatorBadSymbolException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        /// <summary>
        /// Produces "ExpressionEvaluator Bad Symbol" followed directly by the inner message, with
        /// the inner exception kept.
        /// </summary>
        public EvaluatorBadSymbolException(Exception inner) : base("ExpressionEvaluator Bad Symbol", inner) { }
        public EvaluatorBadSymbolException(string message) : base(message) { }
        public EvaluatorBadSymbolException(string message, Exception inner) : base(message, inner) { }
        public EvaluatorBadSymbolException() : base("ExpressionEvaluator Bad Symbol") { }
    }

    [Serializable]
    public class EvaluatorNotInitializedException : ExpressionEvaluatorBaseException
    {
        protected EvaluatorNotInitializedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        /// <summary>
        /// The inner message goes into the text, but the inner exception itself is not passed on as
        /// InnerException.
        /// </summary>
        public EvaluatorNotInitializedException(Exception inner) : base("ExpressionEvaluator Not Initialized" + inner.Message) { }
        public EvaluatorNotInitializedException(string message) : base(message) { }
        public EvaluatorNotInitializedException() : base("ExpressionEvaluator Not Initialized") { }
    }

    [Serializable]
    public class EvaluatorOutOfBoundsException : ExpressionEvaluatorBaseException
    {
        protected EvaluatorOutOfBoundsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public EvaluatorOutOfBoundsException(Exception inner) : base("ExpressionEvaluator Out Of Bounds", inner) { }
        public EvaluatorOutOfBoundsException(string message) : base(message) { }
        public EvaluatorOutOfBoundsException() : base("ExpressionEvaluator Out Of Bounds") { }
    }

    [Serializable]
    public class EvaluatorSyntaxErrorException : ExpressionEvaluatorBaseException
    {
        protected EvaluatorSyntaxErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public EvaluatorSyntaxErrorException(Exception inner) : base("ExpressionEvaluator Syntax Error", inner) { }
        public EvaluatorSyntaxErrorException(string message) : base(message) { }
        public EvaluatorSyntaxErrorException() : base("ExpressionEvaluator Syntax Error") { }
    }

    [Serializable]
    public class EvaluatorUnknownTypeException : ExpressionEvaluatorBaseException
    {
        protected EvaluatorUnknownTypeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public EvaluatorUnknownTypeException(Exception inner) : base("ExpressionEvaluator Unknown Type", inner) { }
        public EvaluatorUnknownTypeException(string message) : base(message) { }
        public EvaluatorUnknownTypeException() : base("ExpressionEvaluator Unknown Type") { }
    }

    [Serializable]
    public class EvaluatorSpecifiedConversionNotSupportedException : ExpressionEvaluatorBaseException 
    {
        protected EvaluatorSpecifiedConversionNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        /// <summary>
        /// For example, ("Float", "TargAddr") gives the message "From: Float To: TargAddr".
        /// </summary>
        public EvaluatorSpecifiedConversionNotSupportedException(string fromType, string toType) :
            base(String.Format("From: {0} To: {1}", fromType, toType)) 
        { }

        /// <summary>
        /// Only the message of e is kept. e itself is not passed on as InnerException.
        /// </summary>
        public EvaluatorSpecifiedConversionNotSupportedException(string fromType, string toType, Exception e)
            : base(String.Format("From: {0} To: {1} - {2}", fromType, toType, e.Message))
        { }

        /// <summary>
        /// The sub-type follows the target after a colon, as in "To: X:Y".
        /// </summary>
        public EvaluatorSpecifiedConversionNotSupportedException(string fromType, string toType, string toSubType) : 
            base(String.Format("From: {0} To: {1}:{2}", fromType, toType, toSubType))
        { }

        public EvaluatorSpecifiedConversionNotSupportedException(string fromType, string toType, string toSubType, Exception e) : 
            base(String.Format("From: {0} To: {1}:{2} - {3}", fromType, toType, toSubType, e.Message))
        { }
        
    }

    [Serializable]
    public class EvaluatorConversionErrorException : ExpressionEvaluatorBaseException
    {
        protected EvaluatorConversionErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        /// <summary>
        /// The message is the inner exception's message alone. The inner exception itself is not
        /// kept.
        /// </summary>
        public EvaluatorConversionErrorException(Exception inner) : base(inner.Message) { }
        public EvaluatorConversionErrorException(string message) : base(message) { }

    } 
}
