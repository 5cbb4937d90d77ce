namespace QuasaRia.Core.GenericClasses
{
    /// <summary>
    /// A result with no data beyond success or the error message.
    /// </summary>
    public class EmptyResult : Result
    {
        private EmptyResult()
        {
        }

        private EmptyResult(string errorMessage) : base(errorMessage)
        {
        }

        public static EmptyResult Success()
        {
            return new EmptyResult();
        }

        public static EmptyResult Error(string errorMessage)
        {
            return new EmptyResult(errorMessage);
        }
    }
}
