using System;

namespace QuasaRia.Core.Dates
{ 
  /// <summary>
  /// Provides services to get the current date
  /// </summary>
  public class CurrentDateProvider : ICurrentDateProvider
  {
    /// <summary>
    /// Provides the local date and time
    /// </summary>
    public DateTime Now => DateTime.Now;

    /// <summary>
    /// Gets the UTC date and time
    /// </summary>
    public DateTime UtcNow => DateTime.UtcNow;

  }

}
