/*
 * Tears down the networked game and returns to the hub scene. It disposes every client and server
 * world and deletes the hosted relay room if one exists. It then loads the hub behind a loading
 * screen, forces the current app state to exit and recreates the local frontend world.
 * GameMenu.isReturningToHub is true for the whole sequence.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using DORVILIN.Bootstrap.Frontend;
using DORVILIN.RelaySupport;
using MyBox;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameHubReturner
{
    public static async UniTask ReturnToHubFromGame()
    {
        var config = ServiceLocator.Resolve<GameGeneralConfig>();
        var appStateMachine = ServiceLocator.Resolve<AppStateMachine>();
        var appState = ServiceLocator.Resolve<AppState>();
        var canvas = ServiceLocator.Resolve<LoadingCanvas>();

        GameMenu.isReturningToHub = true;
        
        List<World> worlds = new List<World>();
        // Worlds are collected first and disposed after the loop so that World.All does not change
        // while it is being enumerated.
        foreach (var world in World.All)
        {
            if (world.IsClient() || world.IsServer())
            {
                worlds.Add(world);
            }

            if (world.IsServer() && RelayHelper.GetJoinCode().IsNotNullOrEmpty())
            {
                using var tokenSource = new CancellationTokenSource(config.TIME_BEFORE_CANCELATION);
                await RoomServiceWrapper.DeleteOpenRoomByCode(appState.HostPrivateKey, tokenSource.Token);
            }
        }
       
        foreach (var world in worlds)
        {
            world.Dispose();
        }

        // Without a stored name, the recreated local world is named DefaultWorld.
        if (Frontend.OldFrontendWorldName.IsNullOrEmpty())
        {
            Frontend.OldFrontendWorldName = "DefaultWorld";
        }
 
        canvas.StartLoadingScreen();
        await SceneManager.LoadSceneAsync(config.hubSceneName);

        appStateMachine.CurrentState.ForceExit();
        
        Draviro.Compatibility.UnityNetCode.DraviroClientServerBootstrap.CreateLocalWorld(Frontend.OldFrontendWorldName);

        GameMenu.isReturningToHub = false;
    }
}
