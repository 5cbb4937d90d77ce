/*
 * The two HTTP methods, Get and Post, available to API tasks.
 */
using QuasaRia.Core.Attributes;
using QuasaRia.Core.Validation;
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Scheduler.Tasks.Api
{
  public enum HttpMethodType
  {
    Get,
    Post
  }
}
