/*
 * Builds the presentation super system from three sets of systems, added in this sequence. The
 * first is the main camera system. The second covers material switching, render mesh duplication,
 * the screen panel and the pointer hint. The third is the audio listener volume system. It lives
 * in the presentation group and is not auto-created.
 */
using Unity.Entities;
using Unity.Entities.Graphics;

[UpdateInGroup(typeof(PresentationSystemGroup))]
[DisableAutoCreation]
public class MetaversPresentationClientSystems : Draviro.SuperSystem
{
    protected override void CreateSystems()
    {
        CreateCoreSystems();

        CreateRenderClientSystems();

        CreateSoundClientSystems();
    }

    #region Render
    private void CreateCoreSystems()
    {
        GetOrCreateAndAddUnmanagedSystem<MainCameraSystem>();
    }



    private void CreateRenderClientSystems()
    {
        GetOrCreateAndAddManagedSystem<DORVILIN.Systems.SwitchGameMainMaterialSystem>();
        GetOrCreateAndAddManagedSystem<DORVILIN.Systems.SwitchMaterialSystem>();
        GetOrCreateAndAddManagedSystem<DORVILIN.Systems.RenderMeshEntityDuplicatorSystem>();

        GetOrCreateAndAddManagedSystem<DORVILIN.Systems.ScreenPanelSystem>();
        GetOrCreateAndAddManagedSystem<DORVILIN.Systems.PointerHintSystem>();
    }
    #endregion

    #region Sound
    private void CreateSoundClientSystems()
    {
        GetOrCreateAndAddUnmanagedSystem<AudioListenerVolumeSystem>();
    }
    #endregion
}
