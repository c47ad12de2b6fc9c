namespace g
{
    using System;
    using System.Runtime.Serialization;
    using System.Security;

    /// <summary>Describes an exception thrown when a call to the ModuleLoadExceptionHandler method fails.</summary>
    /// <filterpriority>2</filterpriority>
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        #region Fields (2) 

        private System.Exception nestedException;
        /// <summary>
        /// The placeholders are {0} the exception type, {1} the message, {2} the inner exception
        /// text and {3} the nested exception text.
        /// </summary>
        private const string formatString =
             "\n{0}: {1}\n" +
             "--- Start of primary exception ---\n" +
             "{2}\n" +
             "--- End of primary exception ---\n\n" +
             "--- Start of nested exception ---\n" +
             "{3}\n" +
             "--- End of nested exception ---\n";

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>Initializes a new instance of the ModuleLoadExceptionHandlerException class with serialized data.</summary>
        /// <param name="info">The object that holds the serialized object data</param>
        /// <param name="context">The contextual information about the source or destination</param>
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This key must match the one written in GetObjectData, or the nested exception is
            // lost on deserialization.
            this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }

        /// <summary>Initializes a new instance of the ModuleLoadExceptionHandlerException class with a specified error message and references to the inner exception and nested exception that are the cause of this exception.</summary>
        /// <param name="message">The message that describes the exception. The caller of this constructor is required to ensure that this string has been localized for the current system culture</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified</param>
        /// <param name="nestedException">The nested exception during calling of the exception handler method</param>
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            // nestedException may be null; ToString then prints an empty nested section.
            this.NestedException = nestedException;
        }

        #endregion Constructors 

        #region Properties (1) 

        /// <summary>Gets or sets the exception thrown by the ModuleLoadExceptionHandler method</summary>
        public Exception NestedException
        {
            get { return this.nestedException; }
            set { this.nestedException = value; }
        }

        #endregion Properties 

        #region Methods (2) 

        // Public Methods (1) 

        /// <summary>Creates and returns a string representation of the current exception.</summary>
        /// <filterpriority>1</filterpriority>
        public override string ToString()
        {
            string nestedExText, innerExText;

            // A null message, inner exception or nested exception each print as empty text inside
            // the fixed frame, so the output layout never changes.
            if (this.InnerException != null)
                innerExText = this.InnerException.ToString();
            else
                innerExText = string.Empty;

            if (this.NestedException != null)
                nestedExText = this.NestedException.ToString();
            else
                nestedExText = string.Empty;

            return string.Format(formatString,
                    new object[] {
                        this.GetType(),
                        this.Message == null ? string.Empty : this.Message,
                        innerExText == null ? string.Empty : innerExText,
                        nestedExText == null ? string.Empty : nestedExText
                    }
                );
        }

        // Protected Methods (1) 

        /// <summary>Sets the specified SerializationInfo object with the exception information, including the nested exception.</summary>
        /// <param name="info">The object that holds the serialized object data</param>
        /// <param name="context">The contextual information about the source or destination</param>
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, so the message and inner exception round-trip through
            // the base serialization constructor.
            base.GetObjectData(info, context);
            // Stored as type Exception under the same key the serialization constructor reads. The
            // nested exception must itself be serializable for this call to succeed.
            info.AddValue("NestedException", this.NestedException, typeof(Exception));
        }

        #endregion Methods 
    }
}
