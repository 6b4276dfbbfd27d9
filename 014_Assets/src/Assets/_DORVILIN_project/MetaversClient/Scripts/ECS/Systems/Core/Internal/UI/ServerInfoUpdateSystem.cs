/*
 * Reports the server's connected-player count to the room service, but only while the relay helper
 * returns a non-empty join code. On each server update it reads the connection events for the
 * current tick from the NetworkStreamDriver singleton. A Connected or Disconnected event recounts
 * players with SetCurrentPlayersCount, sends an update without waiting for it, and resets the tick
 * counter. If there are no events, the counter counts up and sends an awaited periodic update once
 * it passes TICKS_TO_UPDATE.
 */
using Cysharp.Threading.Tasks;
using DORVILIN.RelaySupport;
using Draviro;
using System;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using UnityEngine;
using UnityEngine.Scripting;

[UpdateAfter(typeof(NetworkReceiveSystemGroup))]
[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
public partial class ServerInfoUpdateSystem : SystemBase
{
    private AppState _appState;
    private int currentUserCount = 1;
    private int currentTick = 0;
    /// <summary>
    /// The check is strictly greater than, so with no connection events the periodic update fires
    /// on the 3001st update after a reset.
    /// </summary>
    private int TICKS_TO_UPDATE = 3000;


    [Preserve]
    protected override async void OnUpdate()
    {
        var connectionEvents = SystemAPI.GetSingleton<NetworkStreamDriver>().ConnectionEventsForTick;
        _appState ??= ServiceLocator.Resolve<AppState>();

        if (!String.IsNullOrEmpty(RelayHelper.GetJoinCode()))
        {
            foreach (var evt in connectionEvents)
            {
                if (evt.State == ConnectionState.State.Connected)
                {
                    SetCurrentPlayersCount();

                    RoomServiceWrapper.UpdateOpenRoomInfo(new WebModels.RoomModel()
                    {
                        privateKey = _appState.HostPrivateKey,
                        playersCount = currentUserCount,
                    }, new()).Forget();
                    currentTick = 0;
                }

                if (evt.State == ConnectionState.State.Disconnected)
                {
                    SetCurrentPlayersCount();
                   
                    RoomServiceWrapper.UpdateOpenRoomInfo(new WebModels.RoomModel()
                    {
                        privateKey = _appState.HostPrivateKey,
                        playersCount = currentUserCount,
                    }, new()).Forget();

                    currentTick = 0;
                }
            }

            currentTick++;

            if(currentTick > TICKS_TO_UPDATE)
            {
                // OnUpdate is async void, so it returns at the await below and is called again on
                // later frames. The large negative value keeps the counter below the threshold
                // until the request finishes and the counter is set back to 0.
                currentTick = -100000;

                SetCurrentPlayersCount();
                await RoomServiceWrapper.UpdateOpenRoomInfo(new WebModels.RoomModel()
                {
                    privateKey = _appState.HostPrivateKey,
                    playersCount = currentUserCount,
                }, new());

                currentTick = 0;
            }

        }


    }

    private void SetCurrentPlayersCount()
    {
        // The count is rebuilt from zero on every call, and only connections whose state is
        // Connected are counted.
        currentUserCount = 0;
        foreach (var (connection, e) in SystemAPI.Query<RefRO<NetworkStreamConnection>>().WithEntityAccess())
        {
            if(connection.ValueRO.CurrentState == ConnectionState.State.Connected)
            {
                currentUserCount++;
            }
        }
    }
}
