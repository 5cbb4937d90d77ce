/*
 * Choices for selecting a bill-of-materials revision: the last approved one, the last one, or a
 * specific one.
 */
namespace QuasaRia.Core.ERP.Epicor.Hierarchies
{
  public enum BillOfMaterialsRevisionOptions
  {
    LastApproved,
    Last,
    Specific
  }
}
