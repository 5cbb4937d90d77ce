/*
 * Serializes PlaylistItemResult objects, registering obsolete type mappings on construction and
 * clearing the result's non-persistable state before it is saved.
 */
using QuasaRia.Core.Olap.Serialization;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Validation;
using System.Collections.Generic;

namespace QuasaRia.Core.Playlists.Results.Serialization
{
    public class PlaylistItemResultSerializer : Serializer<PlaylistItemResult>
    {
        #region Constructors

        public PlaylistItemResultSerializer()
        {
            // Registration happens in the constructor, so every instance can read older serialized
            // forms.
            SerializationHelper.ConfigureObsoleteTypes<PlaylistItemResult>(this);
        }

        #endregion

        #region Protected Methods

        protected override IEnumerable<ValidationMessage> ResetNonPersistables(PlaylistItemResult obj, ISecurityInfo securityInfo)
        {
            // Base resets run first, and their validation messages are what is returned.
            var msgs = base.ResetNonPersistables(obj, securityInfo);
            obj.ResetNonPersistables();
            return msgs;
        }

        #endregion
    }
}
