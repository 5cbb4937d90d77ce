/*
 * Declares an empty public class that has no members or behavior.
 */
namespace QuasaRia.Core.Reports.Olap.Captions.Expressions
{
    public class MemberExpressionFunctions
    {
        
    }
}
