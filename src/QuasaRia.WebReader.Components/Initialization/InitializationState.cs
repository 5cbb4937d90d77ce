/*
 * Immutable holder for one flag, fixed at construction, saying whether initialization has
 * completed.
 */
namespace QuasaRia.WebReader.Components.Initialization
{
    public class InitializationState
    {
        public bool Initialized { get; }

        public InitializationState(bool initialized) => Initialized = initialized;
    }
}
