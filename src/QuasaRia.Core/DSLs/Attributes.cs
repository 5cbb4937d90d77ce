/*
 * Declares field attributes: one pairs a regex pattern with a precedence that DslTokenizer reads
 * from enum fields to build token definitions, and the other is an empty marker.
 */
using System;

namespace QuasaRia.Core.DSLs
{
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
  public class DslTokenMatchAttribute : Attribute
  {
    public string RegexPattern { get; private set; }
    public int Precedence { get; private set; }
    public DslTokenMatchAttribute(string regexPattern, int precedence)
    {
      RegexPattern = regexPattern;
      Precedence = precedence;
    }
  }

  public class DslTokenOperatorAttribute : Attribute
  {
  }
}
