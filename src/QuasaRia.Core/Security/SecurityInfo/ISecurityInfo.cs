/*
 * Describes the current caller: machine name and ClaimsPrincipal are settable, identity is
 * read-only, and IsPermitted tests a claim type.
 */
using System;
using System.Security.Claims;
namespace QuasaRia.Core.Security.SecurityInfo
{
    public interface ISecurityInfo
    {
        string MachineName { get; set; }
        ClaimsPrincipal ClaimsPrincipal { get; set; }
        string Username { get; }
        Guid UserId { get; }
        bool IsPermitted(string claimType);
    }
}
