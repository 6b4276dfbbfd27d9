// Stand-in for Unity's player loop: the host calls Frame() once per frame.
using System;
namespace UnityEngine
{
    public static class EngineLoop
    {
        public static float FixedStep = 1f / 60;
        public static event Action AfterLateUpdate;
        public static void Frame()
        {
            UnitySynchronizationContext.InstallOnCurrentThread();
            Object.FlushDestroyed();
            SceneManagement.SceneManager.RunPending();
            // Each frame moves time forward by exactly FixedStep in this stub, not by the measured
            // real time as in Unity.
            Time.unscaledDeltaTime = FixedStep; Time.unscaledTime += FixedStep;
            Time.deltaTime = FixedStep * Time.timeScale; Time.time += Time.deltaTime;
            Time.frameCount++;
            Input.BeginFrame();
            MonoBehaviour.SendMouseDown();
            MonoBehaviour.RunStarts();
            MonoBehaviour.RunEach(m => m.Update);
            Coroutine.Resume(false);
            UnitySynchronizationContext.Run();
            MonoBehaviour.RunEach(m => m.LateUpdate);
            AfterLateUpdate?.Invoke();
            Coroutine.Resume(true);
            Object.FlushDestroyed();
        }
    }
}
