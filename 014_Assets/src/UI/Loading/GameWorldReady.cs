/*
 * Polls the client world once per Update frame for two ECS queries: a SceneLoaded entity and a
 * first-person character owned locally. The wait ends on success, on a timeout, or when the world
 * is destroyed, and then a fixed number of frames pass. Errors other than cancellation are logged
 * and do not stop the caller.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DORVILIN.Bootstrap;
using DORVILIN.Components;
using Unity.Entities;
using UnityEngine;

/// <summary>
/// Готовность загруженной локации: Client-мир создан, сцена помечена SceneLoaded
/// и своя капсула реплицирована (GhostOwnerIsLocal). По таймауту ожидание
/// прекращается, после чего выжидается ещё несколько кадров.
/// </summary>
public static class GameWorldReady
{
    /// <summary>
    /// Measured with unscaled delta time, so a paused or scaled time scale does not stretch the
    /// timeout.
    /// </summary>
    const float k_TimeoutSeconds = 60f;
    const int k_SettleFrames = 12;

    public static async UniTask WaitAsync(CancellationToken token)
    {
        World world = NetCodeWorlds.ClientWorld;
        // With no usable client world it returns at once, skipping the settle frames too.
        if (world == null || !world.IsCreated)
            return;

        EntityQuery sceneQuery = default;
        EntityQuery characterQuery = default;
        // Set only after both queries exist, so finally never disposes default queries.
        bool haveQueries = false;
        try
        {
            EntityManager em = world.EntityManager;
            sceneQuery = em.CreateEntityQuery(ComponentType.ReadOnly<SceneLoaded>());
            characterQuery = em.CreateEntityQuery(
                ComponentType.ReadOnly<FirstPersonCharacterComponent>(),
                ComponentType.ReadOnly<Unity.NetCode.GhostOwnerIsLocal>());
            haveQueries = true;

            float waited = 0f;
            // If the world is destroyed mid-wait, the loop ends and the method still waits the
            // settle frames.
            while (world.IsCreated)
            {
                if (!sceneQuery.IsEmptyIgnoreFilter && !characterQuery.IsEmptyIgnoreFilter)
                    break;

                waited += Time.unscaledDeltaTime;
                if (waited > k_TimeoutSeconds)
                {
                    Debug.LogWarning($"[GameWorldReady] the room did not report ready in {k_TimeoutSeconds} s " +
                                     $"(scene loaded: {!sceneQuery.IsEmptyIgnoreFilter}, " +
                                     $"own character: {!characterQuery.IsEmptyIgnoreFilter}) - dropping the loading screen anyway");
                    break;
                }

                await UniTask.Yield(PlayerLoopTiming.Update, token);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation propagates; every other exception is logged and swallowed so the
            // loading flow continues.
            throw;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        finally
        {
            // Queries belong to the world's EntityManager, so they are disposed only while that
            // world still exists.
            if (haveQueries && world.IsCreated)
            {
                sceneQuery.Dispose();
                characterQuery.Dispose();
            }
        }

        // Ещё несколько кадров перед тем, как считать мир готовым
        await UniTask.DelayFrame(k_SettleFrames, PlayerLoopTiming.Update, token);
    }
}
