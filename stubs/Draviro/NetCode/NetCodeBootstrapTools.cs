// Stand-in for Latios Compatibility.UnityNetCode's NetCodeBootstrapTools and default-variant hook (as Draviro).
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;
using Unity.NetCode;

namespace Draviro.Compatibility.UnityNetCode
{
    public interface ISpecifyDefaultVariantsBootstrap { void RegisterDefaultVariants(Dictionary<ComponentType, DefaultVariantSystemBase.Rule> defaultVariants); }

    [DisableAutoCreation]
    public partial class DraviroDefaultVariantSystem : DefaultVariantSystemBase
    {
        protected override void RegisterDefaultVariants(Dictionary<ComponentType, Rule> defaultVariants)
        {
            var t = DraviroClientServerBootstrap.Find<ISpecifyDefaultVariantsBootstrap>();
            if (t != null) ((ISpecifyDefaultVariantsBootstrap)Activator.CreateInstance(t)).RegisterDefaultVariants(defaultVariants);
        }
    }

    public static class NetCodeBootstrapTools
    {
        // The NetCode stand-in's own systems create its singletons; nothing is moved onto a blackboard entity.
        public static void InitializeNetCodeSingletonsOnTheWorldBlackboardEntity(DraviroWorld world) { }

        static bool IsGenerated(Type t) => t.FullName.Contains("Generated") || t.Name.EndsWith("SendCommandSystem") || t.Name.EndsWith("ReceiveCommandSystem") || t.Name.EndsWith("GhostComponentSerializerRegistrationSystem");

        public static void InjectUnityAndNetCodeGeneratedSystems(IEnumerable<SystemTypeIndex> systems, World world, ComponentSystemGroup defaultGroup = null, bool silenceWarnings = true)
        {
            world.GetOrCreateSystem<DraviroDefaultVariantSystem>();
            BootstrapTools.Inject(systems.Select(TypeManager.GetSystemType).Where(t => BootstrapTools.IsUnity(t) || IsGenerated(t)), world, defaultGroup);
        }
    }
}
