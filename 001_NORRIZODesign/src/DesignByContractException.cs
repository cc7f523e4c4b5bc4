using System;

namespace NORRIZO.Design
{
    /// <summary>
    /// The default Exception that NORRIZO.Design.Contract throws when a Design-by-Contract violation is found.  This Exception should never
    /// be thrown directly, instead one of the derived exceptions should be thrown. 
    /// </summary>
    [Serializable()]
    public class DesignByContractException : Exception
    {
        /// <summary>
        /// Creates an instance of the DesignByContractException class. 
        /// </summary>
        public DesignByContractException()
        {
        }

        /// <summary>
        /// Creates an instance of the DesignByContractException class. 
        /// </summary>
        /// <param name="message">Informative reason for the exception.</param>
        public DesignByContractException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates an instance of the DesignByContractException class. 
        /// </summary>
        /// <param name="message">Informative reason for the exception.</param>
        /// <param name="inner">The inner exception.</param>
        public DesignByContractException(string message, Exception inner )
            : base(message, inner)
        {
        }
    }



    /// <summary>
    /// The default Exception that NORRIZO.Design.Contract throws when a Design-by-Contract Precondition violation is found.
    /// Precondition violations should be used at the boundaries of an assembly whether you are expecting null values,
    /// negative values, empty strings, etc.
    /// </summary>
    [Serializable()]
    public class PreconditionViolationException : DesignByContractException
    {
        /// <summary>
        /// Creates an instance of the PreconditionViolationException class
        /// </summary>
        public PreconditionViolationException() 
            : base() 
        {
        }

        /// <summary>
        /// Creates an instance of the PreconditionViolationException class. 
        /// </summary>
        /// <param name="message">Informative reason for the exception.</param>
        public PreconditionViolationException(string message) 
            : base(message) 
        {
        }

        /// <summary>
        /// Creates an instance of the PreconditionViolationException class. 
        /// </summary>
        /// <param name="message">Informative reason for the exception.</param>
        /// <param name="inner">The inner exception.</param>
        public PreconditionViolationException(string message, Exception inner ) 
            : base(message, inner) 
        { 
        }
    }



    /// <summary>
    /// The default Exception that NORRIZO.Design.Contract throws when a Design-by-Contract Postcondition violation is found.
    /// Postcondition violations are used at the boundaries of an assembly to specify what ranges, enumerations, etc.
    /// the return value of a routine is going to be. Contracts that specify nullable relationships are another example
    /// of how postconditions can be used effectively. 
    /// </summary>
    [Serializable()]
    public class PostconditionViolationException : DesignByContractException
    {
        /// <summary>
        /// Creates an instance of the PostconditionViolationException class
        /// </summary>
        public PostconditionViolationException() 
            : base() 
        {
        }

        /// <summary>
        /// Creates an instance of the PostconditionViolationException class. 
        /// </summary>
        /// <param name="message">Informative reason for the exception.</param>
        public PostconditionViolationException(string message) 
            : base(message) 
        {
        }

        /// <summary>
        /// Creates an instance of the PostconditionViolationException class. 
        /// </summary>
        /// <param name="message">Informative reason for the exception.</param>
        /// <param name="inner">The inner exception.</param>
        public PostconditionViolationException(string message, Exception inner ) 
            : base(message, inner) 
        { 
        }
    }



    /// <summary>
    /// The default Exception that NORRIZO.Design.Contract throws when a Design-by-Contract Invariant violation is found.
    /// Invariant violations are used to show that there are conditions that must hold true for the lifetime of the object. 
    /// </summary>
    [Serializable()]
    public class InvariantViolationException : DesignByContractException
    {
        /// <summary>
        /// Creates an instance of the InvariantViolationException class
        /// </summary>
        public InvariantViolationException() 
            : base() 
        {
        }

        /// <summary>
        /// Creates an instance of the InvariantViolationException class. 
        /// </summary>
        /// <param name="message">Informative reason for the exception.</param>
        public InvariantViolationException(string message) 
            : base(message) 
        {
        }

        /// <summary>
        /// Creates an instance of the InvariantViolationException class. 
        /// </summary>
        /// <param name="message">Informative reason for the exception.</param>
        /// <param name="inner">The inner exception.</param>
        public InvariantViolationException(string message, Exception inner ) 
            : base(message, inner) 
        { 
        }
    }


    /// <summary>
    /// The default Exception that NORRIZO.Design.Contract throws when a general condition fails and thus throws an 
    /// AssertViolationException to communicate the failure. 
    /// </summary>
    [Serializable()]
    public class AssertViolationException : DesignByContractException
    {
        /// <summary>
        /// Creates an instance of the AssertViolationException class
        /// </summary>
        public AssertViolationException() 
            : base() 
        {
        }

        /// <summary>
        /// Creates an instance of the AssertViolationException class. 
        /// </summary>
        /// <param name="message">Informative reason for the exception.</param>
        public AssertViolationException(string message) 
            : base(message) 
        {
        }

        /// <summary>
        /// Creates an instance of the AssertViolationException class. 
        /// </summary>
        /// <param name="message">Informative reason for the exception.</param>
        /// <param name="inner">The inner exception.</param>
        public AssertViolationException(string message, Exception inner ) 
            : base(message, inner) 
        { 
        }
    }
}
