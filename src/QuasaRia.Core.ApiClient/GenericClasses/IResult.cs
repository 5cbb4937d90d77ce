namespace QuasaRia.Core.GenericClasses
{
    /// <summary>
    /// The outcome of an operation: success, or an error with its message.
    /// </summary>
    public interface IResult
    {
        bool IsSuccess { get; }

        bool IsError { get; }

        string ErrorMessage { get; }
    }
}
