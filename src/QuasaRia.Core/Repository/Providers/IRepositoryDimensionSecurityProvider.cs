using QuasaRia.Core.CommonInterfaces.Security;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Repository.Providers;

/// <summary>
/// Reads the dimension security rules that apply to a user.
/// </summary>
public interface IRepositoryDimensionSecurityProvider
{
    IEnumerable<IDimensionSecurityItem> GetDimensionSecurityItems(Guid userId);
}
