/*
 * Defines an exception that carries an ErrorType code alongside its message; CreateError is the
 * only place that sets the code, building the message from the Message of the exception that
 * ER.NewInvalidOperationException returns.
 */
using System;
using Obnevio.BatchProcessor.Properties;

namespace Obnevio.BatchProcessor.ComponentModel
{
    public class StorageException : Exception
    {
        /// <summary>
        /// The list of errors that may be raised.
        /// </summary>
        public enum ErrorType
        {
            Unknown,
            ValidateFolderFailed,
        }

        /// <summary>
        /// Stays at Unknown, the first enum member and default value, under all four constructors;
        /// only CreateError assigns it, through the object initializer.
        /// </summary>
        private ErrorType errorType;

        public StorageException()
            : base()
        { }

        public StorageException(string message)
            : base(message)
        { }

        public StorageException(string message, Exception innerException)
            : base(message, innerException)
        { }

        public StorageException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Get the error identifier associated with the exception
        /// </summary>
        public ErrorType Error
        { get { return errorType; } }

        public static StorageException CreateError(ErrorType errorType, params object[] args)
        {
            string errorMessage = string.Empty;
            switch (errorType)
            {
                case ErrorType.ValidateFolderFailed:
                    errorMessage = ER.NewInvalidOperationException(214, args).Message;
                    break;
                // Any other type, Unknown included, gets a message built without args.
                default:
                    errorMessage = ER.NewInvalidOperationException(0).Message;
                    break;
            }
            return new StorageException(errorMessage) { errorType = errorType };
        }
    }
}
