/*
 * Browser-storage record, under one key, holding the chosen repository URL and the refresh token.
 */
namespace QuasaRia.WebReader.Components.Security.SavedAuthInfo;

public class SavedAuthInfoDto
{
    public const string StorageKey = "SavedAuthInfo";
    public string RepositoryUrl { get; set; }
    public string RefreshToken { get; set; }
}
