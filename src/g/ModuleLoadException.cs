namespace g
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>Describes an exception thrown when a module fails to load.</summary>
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ModuleLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
