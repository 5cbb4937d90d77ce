namespace QuasaRia.Core.GenericClasses;

/// <summary>
/// Base for results that carry more data: made without a message it is a success, with one a
/// failure.
/// </summary>
public class Result : IResult
{
    public Result()
    {
        IsSuccess = true;
    }

    public Result(string errorMessage)
    {
        ErrorMessage = errorMessage;
    }

    public bool IsSuccess { get; }

    public bool IsError => !IsSuccess;

    public string ErrorMessage { get; }
}
