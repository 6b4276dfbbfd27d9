/*
 * Checks the settings canvas, dialogs from PanelService, Escape handling and the quit prompt, each
 * reached the way a user would reach it. Several tests first wait until the panel service is no
 * longer busy, because a dialog still opening or closing from an earlier test would change what
 * Escape or a click hits. Dialog buttons are found as instantiated UIPanelButton objects and
 * pressed by invoking their Button's onClick.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;
using static DORVILIN.Tests.App.AppFixture;

namespace DORVILIN.Tests.App
{
    // Settings, dialogs, Escape and quit, reached from the hub as a user reaches them.
    [Collection("App")]
    public class HubShellTests
    {
        static PanelService Panels => ServiceLocator.Resolve<PanelService>();
        static SettingsCanvas Settings => ServiceLocator.Resolve<SettingsCanvas>();

        /// <summary>
        /// Only instantiated buttons, named with Unity's (Clone) suffix, belong to a dialog now on
        /// screen; their count tells a one-button dialog from a two-button one.
        /// </summary>
        static UIPanelButton[] PanelButtons() => Object.FindObjectsByType<UIPanelButton>(FindObjectsSortMode.None).Where(b => b.name.EndsWith("(Clone)")).ToArray();

        static void Press(UIPanelButton b) => b.GetComponentInChildren<Button>().onClick.Invoke();

        [Fact]
        public void SettingsChangeIsAppliedAndKept()
        {
            Assert.True(RunUntil(() => !Panels.IsBusy));
            DORVILIN.Host.Program.Run("click Hub/hubTabsController/_settingsOpenButton");
            Assert.True(Settings.IsOpen);

            // TickCount modulo 80, divided by 100, plus 0.1 gives a volume that varies per run; a
            // remainder of 7 gives 0.17. A value saved by an earlier run therefore rarely passes
            // by chance.
            float volume = 0.1f + System.Environment.TickCount % 80 / 100f;
            Find("Services/SettingsCanvas/_roomVolume").GetComponent<Slider>().value = volume;
            // The slider change must reach PlayerPrefs and the user settings directly, and both
            // are compared to 3 decimal places.
            Assert.Equal(volume, PlayerPrefs.GetFloat("GameRoomVolume"), 3);
            Assert.Equal(volume, ServiceLocator.Resolve<UserSettings>().GetRoomVolume(), 3);

            string before = PlayerPrefs.GetString("Language", "ru");
            DORVILIN.Host.Program.Run("click Services/SettingsCanvas/_languagePicker/_rightButton");
            // The locale changes over later frames, so the test polls until its code differs from
            // the one saved before, which falls back to "ru" when nothing is saved.
            Assert.True(RunUntil(() => LocalizationSettings.SelectedLocale.Identifier.Code != before));
            Assert.Equal(LocalizationSettings.SelectedLocale.Identifier.Code, PlayerPrefs.GetString("Language"));

            Key(KeyCode.Escape);
            Assert.False(Settings.IsOpen);
        }

        [Fact]
        public void DialogButtonRunsItsCallbackAndEscapeClosesOnlyTheTopDialog()
        {
            bool ok = false;
            // An info dialog shows a single button, which must run OkCallback.
            Panels.OpenPanel(new PanelRequest { PrimaryMessageRaw = "Saved", IconType = PanelIconType.Info, OkCallback = () => ok = true });
            Assert.True(RunUntil(() => Panels.IsOpen && PanelButtons().Length == 1));
            Press(PanelButtons()[0]);
            Assert.True(ok);
            Assert.True(RunUntil(() => !Panels.IsBusy));

            Settings.OpenSettings(true);
            int no = 0;
            Panels.OpenPanel(new PanelRequest { PrimaryMessageRaw = "Sure?", IconType = PanelIconType.Question, YesCallback = () => { }, NoCallback = () => no++ });
            Assert.True(RunUntil(() => Panels.IsOpen && PanelButtons().Length == 2));
            // With the yes/no dialog above the open settings, Escape answers No once and closes
            // only the dialog.
            Key(KeyCode.Escape);
            Assert.Equal(1, no);
            Assert.True(Settings.IsOpen);
            Assert.True(RunUntil(() => !Panels.IsBusy));
            // The second Escape closes settings and must not call the No callback again.
            Key(KeyCode.Escape);
            Assert.False(Settings.IsOpen);
            Assert.Equal(1, no);
        }

        [Fact]
        public void QuitAsksThenQuits()
        {
            Assert.True(RunUntil(() => !Panels.IsBusy && !Settings.IsOpen));
            // Each Escape backs out of one thing (a focused mark in the graph, say); with nothing left it asks to quit.
            for (int i = 0; i < 3 && !(Panels.IsOpen && PanelButtons().Length == 2); i++) { Key(KeyCode.Escape); RunUntil(() => Panels.IsOpen, 2000); }
            Assert.True(RunUntil(() => Panels.IsOpen && PanelButtons().Length == 2));
            Assert.False(Application.isQuitRequested);
            // The yes button is picked by name prefix, so the order of the two buttons does not
            // matter.
            Press(PanelButtons().First(b => b.name.StartsWith("_yes")));
            Assert.True(RunUntil(() => Application.isQuitRequested));
        }
    }
}
