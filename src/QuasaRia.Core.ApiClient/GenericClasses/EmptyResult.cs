namespace QuasaRia.Core.GenericClasses
{
    /// <summary>
    /// The outcome of an operation that hands back no value.
    /// </summary>
    public class EmptyResult : IResult
    {
        protected EmptyResult(string errorMessage)
        {
            this.ErrorMessage = errorMessage;
        }

        public bool IsSuccess => this.ErrorMessage == null;

        public bool IsError => !this.IsSuccess;

        /// <summary>
        /// Null on success.
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// Throws the error of a failed result; a successful result does nothing.
        /// </summary>
        public void EnsureSuccess()
        {
            if (this.IsError)
            {
                throw new Exceptions.QuasaRiaException(this.ErrorMessage);
            }
        }

        public static EmptyResult Success()
        {
            return new EmptyResult(null);
        }

        public static EmptyResult Error(string errorMessage)
        {
            return new EmptyResult(errorMessage ?? string.Empty);
        }
    }
}
