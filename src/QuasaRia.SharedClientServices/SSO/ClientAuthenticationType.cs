namespace QuasaRia.SharedClientServices.SSO
{
    /// <summary>
    /// How a client signs in to the QuasaRia server; one value per kind of <see cref="SignInRequest"/>.
    /// </summary>
    public enum ClientAuthenticationType
    {
        UsernamePassword,
        ChallengeResponse,
        PritenexToken,
        Windows
    }
}
