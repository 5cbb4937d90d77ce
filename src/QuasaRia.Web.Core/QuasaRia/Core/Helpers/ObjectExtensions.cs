namespace QuasaRia.Core.Helpers;

public static class ObjectExtensions
{
    /// <summary>
    /// Casts a value already known to be of type <typeparamref name="T"/>, e.g. a boxed int to T
    /// where T is int.
    /// </summary>
    public static T AsT<T>(this object value)
    {
        return (T)value;
    }
}
