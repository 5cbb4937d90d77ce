/*
 * Built-in group with a fixed Id and name, so every repository refers to the Everyone group by the
 * same Guid.
 */
using System;

namespace QuasaRia.Core.Repository.UserGroups.BuiltInGroups
{
    public class EveryoneGroup : BuiltInGroup
    {
        public static Guid EveryoneGroupId = new Guid("fac2017f-f93e-493d-b9eb-805ee39fd1e8");
        public const string EveryoneGroupName = "Everyone";

        public EveryoneGroup()
        {
            Id = EveryoneGroupId;
            Name = EveryoneGroupName;
        }

    }
}
