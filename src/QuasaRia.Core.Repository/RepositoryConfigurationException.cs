using System;
using QuasaRia.Core.Exceptions;

namespace QuasaRia.Core.Repository
{
    /// <summary>
    /// The repository is set up wrongly; its message is shown to the user as a warning.
    /// </summary>
    [Serializable]
    public class RepositoryConfigurationException : QuasaRiaException
    {
        public RepositoryConfigurationException(string message) : base(message) { }
    }
}
