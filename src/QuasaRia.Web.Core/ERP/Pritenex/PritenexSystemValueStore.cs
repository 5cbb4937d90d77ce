namespace QuasaRia.Web.Core.ERP.Pritenex;

/// <summary>
/// Scoped per circuit: the Pritenex company and organisation unit that the page address asks to
/// use instead of the user's own; null when the address gives none.
/// </summary>
public class PritenexSystemValueStore
{
    public Guid? OverrideUserCompanyId { get; set; }

    public Guid? OverrideOrgUnitId { get; set; }
}
