/*
 * Holds the server address as a repository object. Its Id and Name are fixed, and their setters
 * ignore any value given. Only the private url field is written to JSON. Validate returns warnings
 * for a blank, badly formed or query-bearing address, and for plain http on one host suffix.
 * IsValid is true when that list is empty. Equality and hashing compare the stored url string
 * exactly.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Utilities;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;

namespace QuasaRia.Core.Web
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ServerUrl : IRepositoryObject
    {
        /// <summary>
        /// GUID to allow ServerUrl to be saved in repository since it asks for Base
        /// </summary>
        public const string ServerUrlId = "6B106844-BFD8-49A1-9C63-733609E7662E";

        /// <summary>
        /// Serialized directly, so reading JSON sets this field without going through the Url
        /// setter's check and trimming.
        /// </summary>
        [JsonProperty]
        private string url;

        public string Url
        {
            get => url;
            set
            {
                Contract.RequiresNotNullOrEmpty(value, nameof(value));
                url = value.Trim();
            }
        }

        public string Name
        {
            get => "QuasaRiaServerUrl";
            // The setter discards its value, so the name stays fixed through deserialization or
            // assignment.
            set { }
        }

        public Guid Id
        {
            // Parsed on every read; assignments are discarded.
            get => Guid.Parse(ServerUrlId);
            set { }
        }

        /// <summary>
        /// Runs the whole Validate on every read.
        /// </summary>
        public bool IsValid => Validate().Count == 0;

        public ICollection<ValidationMessage> Validate()
        {
            var messages = new List<ValidationMessage>();

            // Trimmed again because the field can be set from JSON without going through the
            // setter.
            var urlToCheck = Url?.Trim();

            if (string.IsNullOrWhiteSpace(urlToCheck))
            {
                // Every finding here is a Warning, never an Error, so ThrowExceptionOnError never
                // throws for these messages.
                messages.Add(new ValidationMessage { Level = ValidationLevel.Warning, Message = "Please enter a Server address." });
            }
            else
            {
                //Malformed urls like "oaidf;asdf://" are considered well formed.  The extra checks below will ensure we have a valid web adress.
                if (!Uri.IsWellFormedUriString(urlToCheck, UriKind.Absolute))
                {
                    messages.Add(new ValidationMessage { Level = ValidationLevel.Warning, Message = "Server address does not appear to be in the correct format." });
                }
                else
                {
                    try
                    {
                        // The address is parsed again to read its Query and Host; the catch turns
                        // any parse exception into a warning.
                        var url = new Uri(urlToCheck, UriKind.Absolute);
                        if (!string.IsNullOrWhiteSpace(url.Query))
                        {
                            messages.Add(new ValidationMessage { Level = ValidationLevel.Warning, Message = "Server address should not have a query string.  Remove the '?' and anything that follows." });
                        }

                        if (url.Host.EndsWith("quasaria.example", StringComparison.OrdinalIgnoreCase) && urlToCheck.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                        {
                            messages.Add(new ValidationMessage { Level = ValidationLevel.Warning, Message = "The Server address must be HTTPS, please use 'https://' instead of 'http://'." });
                        }
                    }
                    catch (Exception e)
                    {
                        messages.Add(new ValidationMessage { Level = ValidationLevel.Warning, Message = "Could not parse the address. Reason: " + e.Message });
                    }
                }
            }

            return messages;
        }

        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var item = obj as ServerUrl;

            // Return true if the fields match:
            return string.Equals(item.url, url);
        }

        public override int GetHashCode()
        {
            // Uses the same field as Equals, so equal instances hash alike.
            return HashCodeGenerator.Generate(url);
        }
    }
}
