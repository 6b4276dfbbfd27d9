/*
 * Each update copies SoundManager.SceneVolume into the volume of every AudioListener on entities
 * owned by the local client, so the listener follows the scene volume setting.
 */
using Draviro.Myri;
using Draviro.Transforms.Abstract;
using Unity.Entities;
using Unity.NetCode;

[DisableAutoCreation]
public partial struct AudioListenerVolumeSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<Draviro.Myri.AudioListener>();
    }

    public void OnUpdate(ref SystemState state)
    {
        foreach (var (a, entity) in SystemAPI.Query<RefRW<AudioListener>>()
                     .WithAll<GhostOwnerIsLocal>()
                     .WithEntityAccess())
        {
            // Written every update, so a change to SceneVolume takes effect on the next frame.
            a.ValueRW.volume = SoundManager.SceneVolume;
        }
    }
}
