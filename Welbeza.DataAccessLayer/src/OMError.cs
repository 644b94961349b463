/*
 * Carries a failure as data: what went wrong, where it arose, how grave it is, and the caught
 * exception and statement or XML involved. The shorter constructors chain to the longest, filling
 * what they omit with ERROR severity and nulls.
 */
using System;

namespace Welbeza
{
    /// <summary>
    /// The error a call returns instead of throwing; null from a call means all went well.
    /// </summary>
    public class OMError
    {
        #region PUBLIC PROPERTIES

        public OMErrorCodes ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public OMErrorObjectType ObjectType { get; set; }

        public string ObjectTypeName { get; set; }

        public OMErrorType ErrorType { get; set; }

        public Exception ExceptionObject { get; set; }

        /// <summary>
        /// The query processor stores the failing SQL statement or the input or filter XML here.
        /// </summary>
        public string ErrorXML { get; set; }

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Leaves each enum at its first member: EXCEPTION, None and Information.
        /// </summary>
        public OMError()
        {

        }

        /// <summary>
        /// ObjectTypeName, ExceptionObject and ErrorXML stay null; the severity becomes ERROR.
        /// </summary>
        public OMError(OMErrorCodes ErrorCode, string ErrorMessage, OMErrorObjectType ObjectType)
            : this(ErrorCode, ErrorMessage, ObjectType, null)
        {

        }

        public OMError(OMErrorCodes ErrorCode, string ErrorMessage, OMErrorObjectType ObjectType, string ObjectTypeName)
            : this(ErrorCode, ErrorMessage, ObjectType, ObjectTypeName, OMErrorType.ERROR, null)
        {

        }

        public OMError(OMErrorCodes ErrorCode, string ErrorMessage, OMErrorObjectType ObjectType, string ObjectTypeName, OMErrorType ErrorType, Exception ExceptionObject)
            : this(ErrorCode, ErrorMessage, ObjectType, ObjectTypeName, ErrorType, ExceptionObject, null)
        {

        }

        public OMError(OMErrorCodes ErrorCode, string ErrorMessage, OMErrorObjectType ObjectType, string ObjectTypeName, OMErrorType ErrorType, Exception ExceptionObject, string ErrorXML)
        {
            this.ErrorCode = ErrorCode;
            this.ErrorMessage = ErrorMessage;
            this.ObjectType = ObjectType;
            this.ObjectTypeName = ObjectTypeName;
            this.ErrorType = ErrorType;
            this.ExceptionObject = ExceptionObject;
            this.ErrorXML = ErrorXML;
        }

        #endregion

    }
}
