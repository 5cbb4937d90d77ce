namespace QuasaRia.Core.RepositoryObjects.Users {

    /// <summary>
    /// Holds fixed marker text that is compared against content to tell encrypted items from plain
    /// ones, so changing it stops existing items from matching.
    /// </summary>
    public class Phrases {

        /// <summary>
        ///  This is to designate encrypted files against those not
        //   Encrypted. The cost of encountering an actual unencrypted
        //   file in a false positive is very small. The cost
        //   of having a hacker decipher everything for lack of marking
        //   is more expensive.
        /// </summary>
        public static string Stuff { get; } = "ENCRYPTION_MARKER_PLACEHOLDER";

    }

}
