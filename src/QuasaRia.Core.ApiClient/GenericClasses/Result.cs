namespace QuasaRia.Core.GenericClasses
{
    /// <summary>
    /// The outcome of an operation that hands back a value on success.
    /// </summary>
    public class Result<T> : EmptyResult
    {
        private Result(T value, string errorMessage) : base(errorMessage)
        {
            this.Value = value;
        }

        /// <summary>
        /// The value; default on error.
        /// </summary>
        public T Value { get; }

        public static Result<T> Success(T value)
        {
            return new Result<T>(value, null);
        }

        public static new Result<T> Error(string errorMessage)
        {
            return new Result<T>(default(T), errorMessage ?? string.Empty);
        }
    }
}
