// Stand-in for Latios Core's SuperSystem and RootSuperSystem (as Draviro): groups that create and order their own children.
using Unity.Entities;

namespace Draviro
{
    public abstract partial class SuperSystem : ComponentSystemGroup
    {
        protected override void OnCreate()
        {
            base.OnCreate();
            if (World is DraviroWorld dw && dw.useExplicitSystemOrdering) EnableSystemSorting = false;
            CreateSystems();
        }

        protected abstract void CreateSystems();

        public SystemHandle GetOrCreateAndAddUnmanagedSystem<T>() where T : struct, ISystem
        {
            var h = World.GetOrCreateSystem<T>();
            AddSystemToUpdateList(h);
            return h;
        }

        public T GetOrCreateAndAddManagedSystem<T>() where T : ComponentSystemBase
        {
            var s = World.GetOrCreateSystemManaged<T>();
            AddSystemToUpdateList(s);
            return s;
        }

        public void SortSystemsUsingAttributes(bool alreadyCreatedRootSystems = false)
        {
            var e = EnableSystemSorting;
            EnableSystemSorting = true;
            SortSystems();
            EnableSystemSorting = e;
        }
    }

    public abstract partial class RootSuperSystem : SuperSystem { }
}
