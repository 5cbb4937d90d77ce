namespace QuasaRia.Core.Olap.Elements.Members.Data.Values
{
    /// <summary>
    /// Marks a member that stands for a special value (null, empty, whitespace, error, ...) rather than a data member.
    /// </summary>
    public interface IValueMember
    {
    }
}
