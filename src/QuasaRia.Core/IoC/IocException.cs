/*
 * Base type for container failures such as a missing root provider or scope.
 */
using System;
namespace QuasaRia.Core.IoC
{
    public class IocException : Exception
    {
        public IocException()
        {
        }

        public IocException(string message)
            : base(message)
        {
        }
    }
}
