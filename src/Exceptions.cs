using System;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Obnevio.BatchProcessor
{
    #region Exceptions specific to the BatchProcessor

    /// <summary>
    /// Created by ER.NewConnectionException with a numbered, formatted message.
    /// </summary>
    [Serializable]
    public class ConnectionException : Exception
    {
        public ConnectionException()
            : base()
        {
        }

        public ConnectionException(string message)
            : base(message)
        {
        }

        public ConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public ConnectionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    #endregion

    #region LFSOException

    /// <summary>
    /// GIC Exception classes and infrastructure
    /// Error handling implementation is very much based on Windows underlying mechanisms.
    /// </summary>
    [Serializable()]
    public class LFSOException : Exception
    {
        /// <summary>
        /// Subtracted from a COM HRESULT to get the local code. The int ErrorCode minus the long
        /// constant is truncated back to int, so 0x80040123 gives 0x123 (291), and 0xC0040005 less
        /// FacilityCr gives 5.
        /// </summary>
        private const long FacilityLfso = 0x80040000L;
        private const long FacilityCr = 0xC0040000L;

        #region implementation of exception handling
        /// <summary>
        /// Constructor for an LFSOException. This extends System.Exception so that natural Exception-catching flow
        /// affects us in the same way.
        /// </summary>
        /// <remarks>
        /// We are doing this since we'll always be in the middle of calling .Net and converting the exceptions 
        /// is the right thing to do.
        /// </remarks>
        public LFSOException()
            : base()
        {
        }

        public LFSOException(string message)
            : base(message)
        {
        }

        public LFSOException(string message, COMException innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Precondition: any inner exception is a COMException, as the constructors that take one
        /// require.
        /// </summary>
        public bool LFROError
        {
            get
            {
                if (this.InnerException == null)
                    return false;

                return IsLFROError(this.InnerException as COMException);
            }
        }

        public bool LFSOError
        {
            get
            {
                if (this.InnerException == null)
                    return false;

                return IsLFSOError(this.InnerException as COMException);
            }
        }

        public bool HttpServError
        {
            get
            {
                if (this.InnerException == null)
                    return false;

                return IsHttpServError(this.InnerException as COMException);
            }
        }

        /// <summary>
        /// Returns 0 when there is no inner exception. The Lfso base is removed when the code
        /// classifies as LFRO or LFSO. Every other code, recognised or not, has the Cr base
        /// removed.
        /// </summary>
        public int ErrorCode
        {
            get
            {
                if (this.InnerException == null)
                    return 0;

                if (this.LFROError || this.LFSOError)
                    return (int)((this.InnerException as COMException).ErrorCode - FacilityLfso);
                else
                    return (int)((this.InnerException as COMException).ErrorCode - FacilityCr);
            }
        }

        #region Helper Methods

        private static bool IsHttpServError(COMException exception)
        {
            int errorCode = (int)(exception.ErrorCode - FacilityCr);
            return Enum.IsDefined(typeof(CrErrorEnum), errorCode);
        }

        private static bool IsLFROError(COMException exception)
        {
            int nError = (int)(exception.ErrorCode - FacilityLfso);
            return Enum.IsDefined(typeof(LfErrorEnum), nError);
        }

        /// <summary>
        /// LFSO codes are the inclusive range 768 to 1537 once the base is removed. They need not
        /// be LfErrorEnum members.
        /// </summary>
        private static bool IsLFSOError(COMException exception)
        {
            int nError = (int)(exception.ErrorCode - FacilityLfso);
            return nError >= 768 && nError <= 1537;
        }

        /// <summary>
        /// True when the HRESULT falls into any of the three groups.
        /// </summary>
        public static bool IsLFSOException(COMException exception)
        {
            return IsHttpServError(exception) || IsLFROError(exception) || IsLFSOError(exception);
        }
        #endregion
        #endregion

        #region implementation of local methods for processing the exception
        /// <summary>
        /// Constructor for an LFSOException. This extends System.Exception so that natural Exception-catching flow
        /// affects us in the same way. That is, instead of all the different layers adding more infrastructure that
        /// won't be handled, we want to be able to just catch <exception type="Exception" and all handling occurs
        /// at the representation level.
        /// </summary>
        /// <param name="exception"></param>
        public LFSOException(COMException exception)
            : base(String.Empty, exception)
        {
        }

        /// <summary>
        /// Computed from the inner COMException on every read. Without one, the message given to
        /// the constructor is used.
        /// </summary>
        public override string Message
        {
            get
            {
                COMException exception = this.InnerException as COMException;
                if (exception == null)
                    return base.Message;

                return this.GetMessage(exception);
            }
        }

        /// <summary>
        /// The Cr group is tested first, so it wins when a code would also map into LfErrorEnum.
        /// The server's text is preferred, and the local string only fills an empty one. The code
        /// is appended, as in "text [291]". LFSO-range and unrecognised codes return the COM
        /// message unchanged.
        /// </summary>
        private string GetMessage(COMException exception)
        {
            #region check for LFSO

            if (IsHttpServError(exception))
            {
                int errorCode = (int)(exception.ErrorCode - FacilityCr);
                string message = exception.Message;
                if (string.IsNullOrEmpty(message))
                    message = CrError.GetErrorString(errorCode);
                return string.Format("{0} [{1}]", message, errorCode);
            }
            else if (IsLFROError(exception))
            {
                int nError = (int)(exception.ErrorCode - FacilityLfso);
                string message = exception.Message;
                if (string.IsNullOrEmpty(message))
                    message = LfError.GetErrorString(nError);
                return string.Format("{0} [{1}]", message, nError);
            }

            #endregion

            return exception.Message;
        }
        #endregion

        /// <summary>
        /// Lets the serializable exception be rebuilt from serialized data.
        /// </summary>
        protected LFSOException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    #endregion
}
