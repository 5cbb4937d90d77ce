using Serilog.Events;

namespace QuasaRia.SharedClientServices.Logging
{
    /// <summary>
    /// Converts a property to text for transport and filtering.
    /// </summary>
    public static class LogEventPropertyValueExtensions
    {
        public static string GetStringValue(this LogEventPropertyValue logEventPropertyValue)
        {
            // We only support scalar value ATM. But both server and Csharp client can support structures. 
            // Conider enhancing the scalar objects types which can convert such as adding a StructureValue.ToString method that returns the JSON

            if (logEventPropertyValue is ScalarValue logEventPropertyScalarValue)
            {
                // Plain strings are returned raw, whereas ToString() would wrap them in quotes.
                if (logEventPropertyScalarValue.Value is string s)
                {
                    return s;
                }
            }

            // Every other value, scalar or structured, uses Serilog's default rendering.
            return logEventPropertyValue.ToString();
        }
    }
}
