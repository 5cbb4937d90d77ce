/*
 * Binds the SuggestedRepositories configuration section; Urls holds repository URLs offered as
 * suggestions.
 */
using System.Collections.Generic;

namespace QuasaRia.WebReader.Components.Security.RepositorySelector;

public class SuggestedRepositoriesOptions
{
    public const string Key = "SuggestedRepositories"; //Matches Appsettings
    public List<string> Urls { get; set; }
}
