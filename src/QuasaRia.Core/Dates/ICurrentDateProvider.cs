using System;

namespace QuasaRia.Core.Dates
{
  /// <summary>
  /// Provides the current date, so callers can be given a fixed one
  /// </summary>
  public interface ICurrentDateProvider
  {
    DateTime Now { get; }

    DateTime UtcNow { get; }
  }
}
