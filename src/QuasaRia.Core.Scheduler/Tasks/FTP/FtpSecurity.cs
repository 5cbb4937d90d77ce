/*
 * FTP authentication modes: anonymous, or by username and password, with the latter carrying
 * readable display text.
 */
using QuasaRia.Core.Attributes;
using QuasaRia.Core.Validation;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Scheduler.Tasks.FTP
{
  public enum FtpSecurity
  {
    Anonymous,
    [Description("Username and Password")]
    UsernamePassword
  }
}
