/*
 * Provides the shared call wrapper for the server-backed providers. It turns a server result into
 * either its payload or an ApiRepositoryException.
 */
using QuasaRia.Core.Repository;
using System;

namespace QuasaRia.Core.ApiClient.Repository.Providers
{
    public abstract class ApiProvider
    {
        /// <summary>
        /// Invokes the server call once and checks ResultOk. If it is set, Result is returned.
        /// Otherwise exceptionMessage and every status detail from the result are copied into the
        /// thrown exception, so the caller never sees a failed result object.
        /// </summary>
        protected T Execute<T>(Func<QuasaRiaServerApiResult<T>> func, string exceptionMessage)
        {
            T output = default(T);

            var result = func.Invoke();

            if (result.ResultOk)
            {
                output = result.Result;
            }
            else
            {
                throw new ApiRepositoryException(exceptionMessage, result.HttpStatusCode, result.Errors, result.MediaType, result.RequiresLogin, result.ServerReturnedExpectedType);
            }

            return output;
        }
    }
}
