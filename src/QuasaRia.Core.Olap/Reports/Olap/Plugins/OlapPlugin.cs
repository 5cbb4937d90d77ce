using System;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using Newtonsoft.Json;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Reports.Plugins;

namespace QuasaRia.Core.Reports.Olap.Plugins
{
   [JsonObject(MemberSerialization.OptIn)]
   public abstract class OlapPlugin : IPlugin, IDisposable
   {
      #region Properties

      #region Methods - Access

      /// <summary>
      /// The base <see cref="OlapReport"/> object
      /// </summary>
      public OlapReport OlapReport { get; set; }
      public Report Report { get; private set; }
      #endregion

      #endregion

      #region Constructors/Destructors/Cleanup
      public OlapPlugin(OlapReport report, ISecurityInfo securityInfo)
      {
         // Routes through the virtual Initialize, so an override runs before the derived
         // constructor body.
         Initialize(report, securityInfo);
      }

      public OlapPlugin()
      { }
      #endregion

      #region Methods - IPlugin Members

      /// <summary>
      /// Default to including the plugin in serialization
      /// </summary>
      /// <returns></returns>
      /// <remarks>This is essentially an empty implementation, but still
      /// allows for overrides in derived classes.</remarks>
      public virtual bool IncludeInSerialization()
      {
         // Returning false keeps the plugin out of the saved report.
         return true;
      }

      /// <summary>
      /// Attaches the plugin to its report and security info.
      /// </summary>
      public virtual void Initialize(Report report, ISecurityInfo securityInfo)
      {
         Contract.RequiresNotNull(report, nameof(report));
         Contract.RequiresNotNull(securityInfo, nameof(securityInfo));

         Report = report;
         // The cast throws InvalidCastException if report is not an OlapReport, after Report has
         // already been assigned.
         OlapReport = (OlapReport)report;
         this.securityInfo = securityInfo;
      }

      /// <summary>
      /// default implementation of non-persistable reset.  Derivatives of this
      /// class can override as required.
      /// </summary>
      public virtual bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
      {
         // Restores the links to report and security context after loading; the cast throws if the
         // args are not the OLAP kind.
         var olapArgs = (OlapResetNonPersistablesEventArgs)args;
         // Report and OlapReport are set to the same object so the two views of the report never
         // disagree.
         Report = olapArgs.Report;
         OlapReport = olapArgs.Report;
         this.securityInfo = olapArgs.SecurityInfo;
         return true;
      }
      #endregion

      #region Methods - IDisposable Members

      /// <summary>
      /// default implementation of Dispose pattern.
      /// </summary>
      public virtual void Dispose()
      {
         // The flag makes repeated Dispose calls harmless; derived overrides can check it before
         // releasing their own resources.
         if (!disposed)
         {
            disposed = true;
         }
      }

      protected bool disposed;

      #endregion

      #region Data Elements

      protected ISecurityInfo securityInfo;

      #endregion
   }
}
