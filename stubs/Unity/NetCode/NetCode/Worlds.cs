// Stand-in for Unity NetCode's ClientServerBootstrap, world extensions and NetCode system groups.
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;

namespace Unity.NetCode
{
    public class ClientServerBootstrap
    {
        public enum PlayType { ClientAndServer = 0, Client = 1, Server = 2 }
        /// <summary>
        /// Fixed to ClientAndServer in this stub; in Unity NetCode it follows the editor play-mode
        /// settings or the build's client and server defines.
        /// </summary>
        public static PlayType RequestedPlayType => PlayType.ClientAndServer;
        public static World ClientWorld => World.All.FirstOrDefault(w => w.IsCreated && w.Flags == WorldFlags.GameClient);

        static World Create(string name, WorldFlags flags, WorldSystemFilterFlags filter)
        {
            var world = new World(name, flags);
            DefaultWorldInitialization.AddSystemsToRootLevelSystemGroups(world, DefaultWorldInitialization.GetAllSystems(filter));
            World.DefaultGameObjectInjectionWorld ??= world;
            return world;
        }
        public static World CreateServerWorld(string name) => Create(name, WorldFlags.GameServer, WorldSystemFilterFlags.ServerSimulation);
        public static World CreateClientWorld(string name) => Create(name, WorldFlags.GameClient, WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.Presentation);
        public static World CreateLocalWorld(string name) => Create(name, WorldFlags.Game, WorldSystemFilterFlags.Default | WorldSystemFilterFlags.LocalSimulation | WorldSystemFilterFlags.Presentation);
    }

    public static class ClientServerWorldExtensions
    {
        public static bool IsServer(this World w) => (w.Flags & WorldFlags.GameServer) == WorldFlags.GameServer;
        public static bool IsClient(this World w) => (w.Flags & WorldFlags.GameClient) == WorldFlags.GameClient || (w.Flags & WorldFlags.GameThinClient) == WorldFlags.GameThinClient;
        public static bool IsServer(this WorldUnmanaged w) => (w.Flags & WorldFlags.GameServer) == WorldFlags.GameServer;
        public static bool IsClient(this WorldUnmanaged w) => (w.Flags & WorldFlags.GameClient) == WorldFlags.GameClient || (w.Flags & WorldFlags.GameThinClient) == WorldFlags.GameThinClient;
    }

    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation, WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true), UpdateAfter(typeof(BeginSimulationEntityCommandBufferSystem))]
    public partial class NetworkReceiveSystemGroup : ComponentSystemGroup { }

    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(NetworkReceiveSystemGroup)), UpdateAfter(typeof(NetworkStreamReceiveSystem))]
    public partial class CommandReceiveSystemGroup : ComponentSystemGroup { }

    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation, WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup)), UpdateAfter(typeof(NetworkReceiveSystemGroup))]
    public partial class GhostInputSystemGroup : ComponentSystemGroup { }

    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation, WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup)), UpdateAfter(typeof(CopyInputToCommandBufferSystem))]
    public partial class CommandSendSystemGroup : ComponentSystemGroup { }

    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup)), UpdateAfter(typeof(CommandSendSystemGroup)), UpdateAfter(typeof(GhostInputSystemGroup)), UpdateAfter(typeof(NetworkReceiveSystemGroup))]
    public partial class PredictedSimulationSystemGroup : ComponentSystemGroup { }

    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(PredictedSimulationSystemGroup), OrderFirst = true), UpdateAfter(typeof(ApplyInputBufferSystem))]
    public partial class PredictedFixedStepSimulationSystemGroup : ComponentSystemGroup { }

    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
    [UpdateInGroup(typeof(SimulationSystemGroup)), UpdateAfter(typeof(PredictedSimulationSystemGroup))]
    public partial class GhostSimulationSystemGroup : ComponentSystemGroup { }

    // NetCode steps its worlds at the simulation tick rate (60 Hz): here each world update is one tick.
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
    [UpdateInGroup(typeof(InitializationSystemGroup), OrderFirst = true), UpdateAfter(typeof(UpdateWorldTimeSystem))]
    public partial class NetworkTickTimeSystem : SystemBase
    {
        double m_Elapsed;
        /// <summary>
        /// The rate is hard-coded and frame time is ignored; Unity NetCode reads the rate from
        /// ClientServerTickRate and may run several ticks, or none, in one frame.
        /// </summary>
        protected override void OnUpdate() { m_Elapsed += 1.0 / 60; World.SetTime(new Unity.Core.TimeData(m_Elapsed, 1f / 60)); }
    }
}

namespace Unity.NetCode
{
    public abstract partial class DefaultVariantSystemBase : SystemBase
    {
        /// <summary>
        /// Returns default and drops the variant type, unlike Unity NetCode's Rule, which records
        /// the variant for server and client.
        /// </summary>
        public struct Rule { public static Rule ForAll(System.Type variantForBoth) => default; }
        protected abstract void RegisterDefaultVariants(Dictionary<ComponentType, Rule> defaultVariants);
        /// <summary>
        /// The registered rules go into a dictionary that is discarded, whereas Unity NetCode keeps
        /// them for choosing ghost component variants.
        /// </summary>
        protected override void OnCreate() { RegisterDefaultVariants(new Dictionary<ComponentType, Rule>()); Enabled = false; }
        protected override void OnUpdate() { }
    }
}
