using System;
using System.Runtime.Serialization;
namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex
{    
	[Serializable]
    public class FeatureNotSupportedInPritenexException : DataSourceException
    {
		public FeatureNotSupportedInPritenexException()
		{
		}

        /// <summary>
        /// The data source name is fixed because the feature is unsupported by every Pritenex
        /// source, not just one.
        /// </summary>
        public FeatureNotSupportedInPritenexException(string message)
            : base(message, "All Pritenex DataSources")
		{
		}

        public FeatureNotSupportedInPritenexException(string message, Exception inner)
            : base(message, "All Pritenex DataSources", inner)
		{
        }

        protected FeatureNotSupportedInPritenexException(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
        }
    }
}
