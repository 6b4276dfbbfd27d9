/*
 * Returns from a model scene to the hub. It passes the current request's project id, or null when
 * there is no request, to HubReturnContext. If the hub scene is already loaded, it applies that
 * pending return in place; otherwise it loads the hub scene and forces InitializeHubState. The
 * request is cleared only when these steps succeed, and an exception is logged and leaves the
 * request set.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class ModelSceneReturner
{
    public static async UniTask ReturnFromModelScene()
    {
        try
        {
            var gameGeneralConfig = ServiceLocator.Resolve<GameGeneralConfig>();
            var enterController = ServiceLocator.Resolve<ModelEnterController>();
            HubReturnContext.Request(enterController.CurrentRequest != null
                ? enterController.CurrentRequest.ProjectId
                : null);

            var hubScene = SceneManager.GetSceneByName(gameGeneralConfig.hubSceneName);
            if (hubScene.IsValid() && hubScene.isLoaded)
                HubReturnContext.ApplyIfPending();
            else
            {
                await SceneManager.LoadSceneAsync(gameGeneralConfig.hubSceneName);
                ServiceLocator.Resolve<AppController>().ForceChangeState<InitializeHubState>();
            }

            enterController.ClearCurrentRequest();
        }
        catch (Exception e)
        {
            Debug.LogError("[ModelSceneReturner] Return to hub failed: " + e);
        }
    }
}
