using System;

namespace QuasaRia.Core.Logging
{
    /// <summary>
    /// Logger taking the category as the type argument T.
    /// </summary>
    public interface IOldLogger
    {
        void Debug<T>(string message, Exception ex = null);

        void Info<T>(string message, Exception ex = null);

        void Warn<T>(string message, Exception ex = null);

        void Error<T>(string message, Exception ex = null);
    }
}
