/*
 * Asks the player to confirm quitting through a localized question panel from PanelService, and on
 * Yes quits after trying to remove the host's open room. The cleanup looks for a server world and
 * reads the host key from AppState. If both exist, it deletes the room by that key, waiting at
 * most 800 ms, and then calls Application.Quit. OnApplicationQuit repeats the room deletion
 * without waiting for it. It then deletes the room cache folder if GameGeneralConfig asks for
 * that.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using Unity.NetCode;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class ApplicationQuitter : MonoBehaviour
{
    [SerializeField] private LocalizedString _quitAskPrimaryLS;
    [SerializeField] private LocalizedString _quitAskAdditionalLS;
    [SerializeField] private LocalizedString _quitAskYesLS;
    [SerializeField] private LocalizedString _quitAskNoLS;

    public void QuitButton()
    {
        var panelService = ServiceLocator.Resolve<PanelService>();
        // Declining runs an empty callback, so only the Yes path leads to quitting.
        var panelRequest = new PanelRequest
        {
            PrimaryMessageLS = _quitAskPrimaryLS,
            AdditionalMessageLS = _quitAskAdditionalLS,
            IconType = PanelIconType.Question,
            YesCallback = QuitImmediate,
            YesLocalizationLS = _quitAskYesLS,
            NoCallback = () => {},
            NoLocalizationLS = _quitAskNoLS
        };

        panelService.OpenPanel(panelRequest);
    }

    public void QuitImmediate()
    {
        // Forget starts the cleanup without awaiting it, so the handler returns at once and the
        // quit happens when the task finishes.
        QuitWithCleanupAsync().Forget();
    }

    /// <summary>
    /// Перед выходом удаляет открытую комнату хоста (с таймаутом), затем закрывает приложение.
    /// </summary>
    private async UniTask QuitWithCleanupAsync()
    {
        // The delete call gets a token that is cancelled after 800 ms, and any exception is
        // swallowed, so Application.Quit still runs when deletion fails.
        await TryDeleteHostedRoom(800);
        Application.Quit();
    }

    /// <summary>
    /// Если есть серверный мир и ключ хоста — удаляет открытую комнату по коду.
    /// Пустой ключ — вызов no-op. Ошибки игнорируются.
    /// </summary>
    private async UniTask TryDeleteHostedRoom(int timeoutMs)
    {
        try
        {
            foreach (var world in Unity.Entities.World.All)
            {
                // Only the first server world is handled. Both the empty-key check and the break
                // after deleting stop the loop, since the key comes from app-wide state, not from
                // the world.
                if (world.IsServer())
                {
                    var key = ServiceLocator.Resolve<AppState>().HostPrivateKey;
                    if (string.IsNullOrEmpty(key))
                        break;
                    // The using block disposes the token source only after the awaited delete has
                    // finished.
                    using (var cts = new System.Threading.CancellationTokenSource())
                    {
                        cts.CancelAfter(timeoutMs);
                        await RoomServiceWrapper.DeleteOpenRoomByCode(key, cts.Token);
                    }
                    break;
                }
            }
        }
        catch
        {
            // ignore
        }
    }

    private void OnApplicationQuit()
    {
        // Синхронный выход без OpenPanel: удаляем комнату как в QuitWithCleanupAsync, не дожидаясь ответа.
        try
        {
            foreach (var world in Unity.Entities.World.All)
            {
                if (world.IsServer())
                {
                    var key = ServiceLocator.Resolve<AppState>().HostPrivateKey;
                    if (string.IsNullOrEmpty(key))
                        break;
                    // This method cannot await, so the delete is fired and forgotten with a token
                    // that is never cancelled.
                    RoomServiceWrapper.DeleteOpenRoomByCode(key, new System.Threading.CancellationTokenSource().Token).Forget();
                    break;
                }
            }
        }
        catch
        {
            // ignore
        }

        // Cache clearing runs whatever happened above, because room errors are caught. The two
        // path strings are joined with no separator, so relativeCachePath must start with one.
        var generalConfig = ServiceLocator.Resolve<GameGeneralConfig>();

        if (!generalConfig.toClearRoomCache) return;

        // The Exists check skips a cache that was never created, and the second argument (true)
        // makes the deletion recursive.
        if (Directory.Exists(Application.persistentDataPath + generalConfig.relativeCachePath))
            Directory.Delete(Application.persistentDataPath + generalConfig.relativeCachePath, true);
    }
}
