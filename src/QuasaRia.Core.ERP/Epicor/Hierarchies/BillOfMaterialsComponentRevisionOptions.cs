/*
 * Choices for selecting a bill-of-materials component's revision, either absolutely or relative to
 * its parent's revision.
 */
namespace QuasaRia.Core.ERP.Epicor.Hierarchies
{
  public enum BillOfMaterialsComponentRevisionOptions
  {
    LastRevisionBeforeParentsRevision,
    LastApprovedRevisionBeforeParentsRevision,
    LastApprovedRevision,
    LastRevision
  }
}
