// Stand-in for Latios Calligraphics text rendering (as Draviro): the installer; no text is drawn.
using Unity.Entities;

namespace Draviro.Calligraphics
{
    public static class CalligraphicsBootstrap { public static void InstallCalligraphics(World world) { } }
}
