// Stand-in for Latios Myri audio (as Draviro): the listener component and the installer; no sound is played.
using Unity.Entities;

namespace Draviro.Myri
{
    public struct AudioListener : IComponentData { public float volume; }

    public static class MyriBootstrap { public static void InstallMyri(World world) { } }
}
