/*
 * Builds exceptions whose messages come from an ID-to-text table, each message ending in an error
 * code made from a numeric error type, the assembly code "C" and the ID padded to four digits. The
 * table is filled once, when the single ER instance is first needed, from the Errors string
 * resources. Each factory method picks an ErrorType and an ID, looks up the template, fills it
 * with any arguments through string.Format, and wraps the text in the matching .NET exception
 * type. An ID with no table entry gets the DefaultError text but keeps its own number in the code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.Collections;

namespace Obnevio.BatchProcessor
{
    /// <summary>
    /// Centralized class to manage generating exceptions.
    /// </summary>
    internal sealed class ER
    {
        #region Types
        /// <summary>
        /// The numeric value, not the name, is passed as the type argument to AppendErrorCode, so
        /// renumbering a member changes every message code of that kind.
        /// </summary>
        internal enum ErrorType
        {
            Generic = 0,
            InvalidOperation = 1,
            Windows = 2,
            ObjectDisposed = 3,
            IndexOutOfRange = 4,
            KeyNotFound = 5,
            Argument = 6,
            NotImplemented = 7,
            NotSupported = 8,
            ConnectionError = 9,
        }
        #endregion

        #region Data

        //
        // Specific exception error IDs
        const string assemblyCode = "C";

        /// <summary>
        /// Set on first read of Instance and reused after that, so the table is built once.
        /// </summary>
        private static ER instance = null;

        #region Exception tokens

        //
        // Exception error IDs
        //
        internal const int DefaultError = 0,
            NotSupported = 1,
            NotImplemented = 2,
            ArgumentNull = 3,
            ArgumentOutOfRangeDefault = 4,
            KeyNotFound = 5,
            IndexOutOfRange = 6,
            ObjectDisposed = 7,
            GenericInvalidOperation = 8,
			GenericInvalidOperationWithInfo = 9,
            Windows32Exception = 10;       

        /// <summary>
        /// Specific exception error IDs
        /// </summary>
        internal const int 
            UnsupportedEntryType = 200,
            NoConnectionInformationProvided = 201,
            ConnectionProfileXmlNotValid = 202,
            FailedToLoadServerList = 203,
            CloseConnectionError = 204,
            ErrorReadingTrustee = 205,
            ErrorReadingTrustees = 206,
            PasswordChangeFailed = 207,
            ConnectionValidationError_Windows = 208,
            ConnectionValidationError = 209,
            CouldNotCreateEntryPath = 210,
            ProfileNameDuplication = 211,
            CannotGetRepositoryList = 212,
            CannotEstablishNewSession = 213,
            ValidateFolderFailed = 214,
            CannotConnectToServer = 215;         
        #endregion

        #region Error mapping
        /// <summary>
        /// Keys are the ID constants. Dictionary.Add throws on a duplicate key, so two constants
        /// with the same value would make the constructor throw.
        /// </summary>
        private Dictionary<int, string> errorMapping;
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Private, so the table is only created through Instance.
        /// </summary>
        private ER()
        {
            this.errorMapping = new Dictionary<int, string>();
            ConstructErrorMapping();
        }
        #endregion

        #region class properties

        /// <summary>
        /// The first read creates the instance and fills its table. Later reads return the same
        /// object.
        /// </summary>
        private static ER Instance
        {
            get
            {
                if (instance == null)
                    instance = new ER();
                return instance;
            }
        }

        /// <summary>
        /// Every lookup goes through Instance, which builds the table before its first use.
        /// </summary>
        private static IDictionary<int, string> ErrorMapping
        {
            get
            {
                return ER.Instance.errorMapping;
            }
        }

        private static string ErrorFormatString
        {
            get
            {
                return Errors.ErrorFormatString;
            }
        }

        private static string NullToString
        {
            get
            {
                return Errors.Null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// An unknown ID uses the DefaultError text while still appending the requested ID. For
        /// example, 999 gives the default text with code 0999.
        /// </summary>
        private static string FormatErrorMessage(int type, int errorCode)
        {
            string errorMessage = string.Empty;
            if (ER.ErrorMapping.ContainsKey(errorCode))
                errorMessage = ErrorMapping[errorCode];
            else
                errorMessage = ER.ErrorMapping[DefaultError];
            return AppendErrorCode(errorMessage, type, errorCode);
        }

        /// <summary>
        /// Only known IDs are formatted with args. An unknown ID yields the default text and drops
        /// the args. If a template has more placeholders than args, string.Format throws a
        /// FormatException.
        /// </summary>
        private static string FormatErrorMessage(int type, int errorCode, params object[] args)
        {
            string errorMessage = string.Empty;
            if (ER.ErrorMapping.ContainsKey(errorCode))
                errorMessage = string.Format(ErrorMapping[errorCode], args);
            else
                errorMessage = ER.ErrorMapping[DefaultError];

            return AppendErrorCode(errorMessage, type, errorCode);
        }

        /// <summary>
        /// Fills ErrorFormatString with four values: message, type, "C" and the ID formatted as D4.
        /// For example, ID 9 becomes "0009" and 215 becomes "0215". IDs above 9999 keep all their
        /// digits.
        /// </summary>
        private static string AppendErrorCode(string message, int type, int errorCode)
        {
            return string.Format(ER.ErrorFormatString, message, type, assemblyCode, errorCode.ToString("D4"));
        }

        /// <summary>
        /// Frame 0 is this method and frame 1 is its caller. The caller's assembly name, reflected
        /// type name, method name and file line number fill the GenericInvalidOperationWithInfo
        /// template. The line number is 0 when no symbol information is available. Any exception
        /// while reading the trace leads to the plain GenericInvalidOperation message.
        /// </summary>
        internal static Exception NewInvalidOperationException()
        {
            try
            {
                StackTrace stackTrace = new StackTrace(true);
                // A trace with no caller frame has nothing to report, so the fallback below is
                // used.
                if (stackTrace.FrameCount > 1)
                {
                    StackFrame sf = stackTrace.GetFrame(1);
                    MethodBase mb = sf.GetMethod();
                    int lineNumber = sf.GetFileLineNumber();
                    return new InvalidOperationException(ER.FormatErrorMessage((int)ErrorType.InvalidOperation,
                        GenericInvalidOperationWithInfo,
                        mb.ReflectedType.Assembly.GetName().Name, mb.ReflectedType.Name, mb.Name, lineNumber));
                }
            }
            catch {}
            // As a fallback use the generic error
            return new InvalidOperationException(ER.FormatErrorMessage((int)ErrorType.InvalidOperation,
                GenericInvalidOperation));
        }

        /// <summary>
        /// This binds to the overload taking an inner exception, with both the inner exception and
        /// args null. The template is therefore used unformatted.
        /// </summary>
        internal static Exception NewInvalidOperationException(int errorCode)
        {
            return NewInvalidOperationException(errorCode, null, null);
        }

        /// <summary>
        /// With null args the template is used as is, so any placeholders stay in the text
        /// literally. The inner exception becomes InnerException in both branches.
        /// </summary>
        internal static Exception NewInvalidOperationException(int errorCode, Exception inner, params object[] args)
        {
            if (args == null)
                return new InvalidOperationException(ER.FormatErrorMessage((int)ErrorType.InvalidOperation, errorCode), inner);
            return new InvalidOperationException(ER.FormatErrorMessage((int)ErrorType.InvalidOperation, errorCode, args), inner);
        }

        /// <summary>
        /// args is null only when a caller passes null explicitly. An empty params array still goes
        /// through string.Format.
        /// </summary>
        internal static Exception NewInvalidOperationException(int errorCode, params object[] args)
        {
            if (args == null)
                return new InvalidOperationException(ER.FormatErrorMessage((int)ErrorType.InvalidOperation, errorCode));
            return new InvalidOperationException(ER.FormatErrorMessage((int)ErrorType.InvalidOperation, errorCode, args));
        }

        /// <summary>
        /// Generic exceptions use ErrorType.Generic (0) as the type in the appended code.
        /// </summary>
        internal static Exception NewException(int errorCode)
        {
            return new Exception(ER.FormatErrorMessage((int)ErrorType.Generic, errorCode));
        }

        internal static Exception NewException(int errorCode, Exception innerException)
        {
            return new Exception(ER.FormatErrorMessage((int)ErrorType.Generic, errorCode), innerException);
        }

        internal static Exception NewException(int errorCode, params object[] args)
        {
            return new Exception(ER.FormatErrorMessage((int)ErrorType.Generic, errorCode, args));
        }

        internal static Exception NewException(int errorCode, Exception innerException, params object[] args)
        {
            return new Exception(ER.FormatErrorMessage((int)ErrorType.Generic, errorCode, args), innerException);
        }

        /// <summary>
        /// objectName sets the ObjectName of the ObjectDisposedException and also fills the message
        /// template.
        /// </summary>
        internal static Exception NewObjectDisposedException(string objectName)
        {
            return new ObjectDisposedException(objectName, ER.FormatErrorMessage((int)ErrorType.ObjectDisposed, (int)ER.ObjectDisposed,
                objectName));
        }

        /// <summary>
        /// A null index is replaced with the Errors.Null text so that the message names it
        /// explicitly.
        /// </summary>
        internal static Exception NewIndexOutOfRangeException(object index)
        {
            if (index == null) index = NullToString;
            return new IndexOutOfRangeException(ER.FormatErrorMessage((int)ErrorType.IndexOutOfRange, (int)ER.IndexOutOfRange,
                index));
        }

        internal static Exception NewKeyNotFoundException(object key)
        {
            if (key == null) key = NullToString;
            return new KeyNotFoundException(ER.FormatErrorMessage((int)ErrorType.KeyNotFound, (int)KeyNotFound, key));
        }

        internal static Exception NewArgumentOutOfRangeException(string arg)
        {
            return NewArgumentOutOfRangeException(arg, null);
        }

        /// <summary>
        /// A non-empty rangeMessage is used verbatim, without an appended code. A null or empty one
        /// uses the ArgumentOutOfRangeDefault template filled with the argument name.
        /// </summary>
        internal static Exception NewArgumentOutOfRangeException(string arg, string rangeMessage)
        {
            if (string.IsNullOrEmpty(rangeMessage))
                return new ArgumentOutOfRangeException(arg, ER.FormatErrorMessage((int)ErrorType.Argument, ArgumentOutOfRangeDefault, arg));
            return new ArgumentOutOfRangeException(arg, rangeMessage);
        }

        /// <summary>
        /// A call with a string second argument binds to the (string, string) overload instead of
        /// this one. To reach this overload with a string value, cast that value to object.
        /// </summary>
        internal static Exception NewArgumentOutOfRangeException(string arg, object value)
        {
            return NewArgumentOutOfRangeException(arg, value, null);
        }

        /// <summary>
        /// value becomes ActualValue on the exception. The message rules are the same as in the
        /// overload without value.
        /// </summary>
        internal static Exception NewArgumentOutOfRangeException(string arg, object value, string rangeMessage)
        {
            if(string.IsNullOrEmpty(rangeMessage))
                return new ArgumentOutOfRangeException(arg, value, ER.FormatErrorMessage((int)ErrorType.Argument, ArgumentOutOfRangeDefault, arg));
            
            return new ArgumentOutOfRangeException(arg, value, rangeMessage);
        }

        internal static Exception NewArgumentNullException(string param)
        {
            return new ArgumentNullException(param, ER.FormatErrorMessage((int)ErrorType.Argument, (int)ER.ArgumentNull, param));
        }

        internal static Exception NewNotSupportedException()
        {
            return new NotSupportedException(ER.FormatErrorMessage((int)ErrorType.NotSupported, (int)ER.NotSupported));
        }

        internal static Exception NewNotImplementedException()
        {
            return new NotImplementedException(ER.FormatErrorMessage((int)ErrorType.NotImplemented, (int)ER.NotImplemented));
        }

        /// <summary>
        /// The inner Win32Exception only supplies the system text for the code. That text gets the
        /// Windows32Exception code appended, and the returned exception keeps the same native error
        /// number.
        /// </summary>
        internal static Exception NewWin32Exception(int error)
        {
            Win32Exception inner = new Win32Exception(error);
            return new Win32Exception(error, ER.AppendErrorCode(inner.Message, (int)ErrorType.Windows, Windows32Exception));
        }

		/// <summary>
		/// error is an ID looked up in the table, such as CannotConnectToServer (215). It is
		/// reported with ErrorType.ConnectionError (9).
		/// </summary>
		internal static Exception NewConnectionException(int error)
        {
            return new ConnectionException(ER.FormatErrorMessage((int)ErrorType.ConnectionError, error));
        }

        internal static Exception NewConnectionException(int error, params object[] args)
        {
            return new ConnectionException(ER.FormatErrorMessage((int)ErrorType.ConnectionError, error, args));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Every ID constant except Windows32Exception gets an entry. Windows32Exception is only
        /// used through AppendErrorCode, which does no lookup. The order of the calls does not
        /// affect lookup.
        /// </summary>
        private void ConstructErrorMapping()
        {
            errorMapping.Add(DefaultError, Errors.DefaultError);
            errorMapping.Add(NotSupported, Errors.NotSupported);
            errorMapping.Add(NotImplemented, Errors.NotImplemented);
            errorMapping.Add(ArgumentNull, Errors.ArgumentNull);
            errorMapping.Add(ArgumentOutOfRangeDefault, Errors.ArgumentOutOfRangeDefault);
            errorMapping.Add(KeyNotFound, Errors.KeyNotFound);
            errorMapping.Add(IndexOutOfRange, Errors.IndexOutOfRange);
            errorMapping.Add(ObjectDisposed, Errors.ObjectDisposed);
            errorMapping.Add(GenericInvalidOperation, Errors.GenericinvalidOperation);
            errorMapping.Add(GenericInvalidOperationWithInfo, Errors.GenericInvalidOperationWithInfo);

            // The specific IDs, 200 to 215, each map to their own Errors resource string.
            errorMapping.Add(UnsupportedEntryType, Errors.UnsupportedEntryType);
            errorMapping.Add(NoConnectionInformationProvided, Errors.NoConnectionInformationProvided);
            errorMapping.Add(ConnectionProfileXmlNotValid, Errors.ConnectionProfileXmlNotValid);
            errorMapping.Add(CouldNotCreateEntryPath, Errors.CouldNotCreateEntryPath);
            errorMapping.Add(FailedToLoadServerList, Errors.FailedToLoadServerList);
            errorMapping.Add(CloseConnectionError, Errors.CloseConnectionError);
            errorMapping.Add(ErrorReadingTrustee, Errors.ErrorReadingTrustee);
            errorMapping.Add(PasswordChangeFailed, Errors.PasswordChangeFailed);
            errorMapping.Add(ErrorReadingTrustees, Errors.ErrorReadingTrustees);
            errorMapping.Add(ConnectionValidationError_Windows, Errors.ConnectionValidationError_Windows);
            errorMapping.Add(ConnectionValidationError, Errors.ConnectionValidationError);
            errorMapping.Add(ProfileNameDuplication, Errors.ProfileNameDuplication);
            errorMapping.Add(CannotGetRepositoryList, Errors.CannotGetRepositoryList);
            errorMapping.Add(ValidateFolderFailed, Errors.ValidateFolderFailed);
            errorMapping.Add(CannotEstablishNewSession, Errors.CannotEstablishNewSession);
            errorMapping.Add(CannotConnectToServer, Errors.CannotConnectToServer);
        }
        #endregion
    }
}
