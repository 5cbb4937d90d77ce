/*
 * Chooses how generated results are written out: all combined into one file, or one file per
 * result. Each value's Description attribute holds its human-readable label.
 */
using QuasaRia.Core.Attributes;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Scheduler.Models;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Validation;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Security.Cryptography.X509Certificates;

namespace QuasaRia.Core.Scheduler.Tasks.Files
{
  public enum GenerationOptions
  {
    [Description("Combine Results into one file")]
    CombineResultsOneFile,
    [Description("A file for each result")]
    FileEachResult
  }
}
