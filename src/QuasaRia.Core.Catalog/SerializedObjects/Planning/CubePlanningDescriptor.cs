/*
 * Plain holder for a cube's name, caption and description.
 */
namespace QuasaRia.Core.Catalog.SerializedObjects.Planning
{
    public class CubePlanningDescriptor
    {
        public string CubeName { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
    }
}
