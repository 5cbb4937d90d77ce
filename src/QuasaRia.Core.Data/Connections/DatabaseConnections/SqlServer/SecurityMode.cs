namespace QuasaRia.Core.Data.Connections.DatabaseConnections.SqlServer
{
    /// <summary>
    /// How a SQL Server connection signs in: as the Windows user, with a SQL Server username and
    /// password, or as the Azure AD user.
    /// </summary>
    public enum SecurityMode
    {
        IntegratedSecurity,
        SpecificUsernameAndPassword,
        AzureADIntegratedSecurity
    }
}
