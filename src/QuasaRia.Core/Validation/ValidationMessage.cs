/*
 * Holds one validation finding: a level and its text. Instances are made with the Error, Warning
 * and Info factories. Only Level and Message are written to JSON, through opt-in attributes.
 * Equality and hashing use the level, the message and the validated object's name, so messages
 * about two different objects that share a name count as equal.
 */
using System;
using System.Diagnostics;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Utilities;
using Newtonsoft.Json;

namespace QuasaRia.Core.Validation
{
    [DebuggerDisplay("{Level} - {Message}")]
    [JsonObject(MemberSerialization.OptIn)]
    public class ValidationMessage
    {
        [JsonProperty]
        public ValidationLevel Level { get; set; }
        [JsonProperty]
        public string Message { get; set; }
        /// <summary>
        /// Not written to JSON; only its Name takes part in equality.
        /// </summary>
        public INameable ValidatedObject { get; set; }
        /// <summary>
        /// Neither serialized nor compared, so messages that differ only in their exception are
        /// equal.
        /// </summary>
        public Exception Exception { get; set; }

        public static ValidationMessage Error(string message)
        {
            Contract.RequiresNotNullOrEmpty(message, nameof(message));
            return new ValidationMessage { Level = ValidationLevel.Error, Message = message };
        }

        public static ValidationMessage Warning(string message)
        {
            Contract.RequiresNotNullOrEmpty(message, nameof(message));
            return new ValidationMessage { Level = ValidationLevel.Warning, Message = message };
        }

        public static ValidationMessage Info(string message)
        {
            Contract.RequiresNotNullOrEmpty(message, nameof(message));
            return new ValidationMessage { Level = ValidationLevel.Info, Message = message };
        }

        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var item = (ValidationMessage)obj;

            // Return true if the fields match:
            return Level == item.Level && Message == item.Message && ValidatedObject?.Name == item.ValidatedObject?.Name;
        }

        public override int GetHashCode()
        {
            // Hashes the same three values that Equals compares, so equal messages hash alike.
            return HashCodeGenerator.Generate(Level, Message, ValidatedObject?.Name);
        }

        public override string ToString()
        {
            // Prints the level and the text, e.g. "Error - Name is missing".
            return string.Format("{0} - {1}", Level, Message);
        }
    }
}
