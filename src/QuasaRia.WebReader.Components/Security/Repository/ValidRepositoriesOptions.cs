/*
 * Binds the ValidRepositories configuration section; Urls lists the allowed repository URLs.
 */
using System.Collections.Generic;

namespace QuasaRia.WebReader.Components.Security.Repository;

public class ValidRepositoriesOptions
{
    public const string Key = "ValidRepositories";
    public List<string> Urls { get; set; }
}
