/*
 * Collects error messages from a master-data resync. The list starts empty.
 */
using System.Collections.Generic;

namespace QuasaRia.Core.ApiClient.Models.Planning
{
    public class ResyncMasterDataResult
    {
        public List<string> Errors { get; set; } = new List<string>();
    }
}
