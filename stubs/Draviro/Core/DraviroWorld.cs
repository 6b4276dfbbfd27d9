// Stand-in for Latios Core's LatiosWorld (as Draviro): a World that creates its root system groups.
using Unity.Entities;

namespace Draviro
{
    public class DraviroWorld : World
    {
        public enum WorldRole { Single, Client, Server, ThinClient }
        public bool useExplicitSystemOrdering;
        public InitializationSystemGroup initializationSystemGroup { get; }
        public SimulationSystemGroup simulationSystemGroup { get; }
        public PresentationSystemGroup presentationSystemGroup { get; }

        /// <summary>
        /// Unlike LatiosWorld, whose constructor also creates world and scene blackboard entities,
        /// this stub creates only the three root groups.
        /// </summary>
        public DraviroWorld(string name, WorldFlags flags = WorldFlags.Game, WorldRole role = WorldRole.Single) : base(name, flags)
        {
            initializationSystemGroup = GetOrCreateSystemManaged<InitializationSystemGroup>();
            simulationSystemGroup = GetOrCreateSystemManaged<SimulationSystemGroup>();
            presentationSystemGroup = GetOrCreateSystemManaged<PresentationSystemGroup>();
        }
    }
}
