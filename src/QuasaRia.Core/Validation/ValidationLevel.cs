/*
 * Severities with values Info 0, Warning 1 and Error 2, so comparing the numbers ranks severity.
 */
namespace QuasaRia.Core.Validation
{
    public enum ValidationLevel
    {
        Info,
        Warning,
        Error
    }
}
