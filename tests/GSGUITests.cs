/*
 * Checks GSGUI through the example host: each test gets a freshly built scene, drives GSGUI
 * directly or through typed commands via Program.Execute, advances time with Program.Wait or
 * Engine.Step, and then reads labels, panel activity and alpha, and engine statics such as
 * Time.timeScale and RenderSettings.fogColor. Calls whose only visible effect is console output,
 * such as quitting, loading a level or opening a link, are checked by capturing Console.Out.
 * Isolation between tests rests on the scene rebuild done at construction.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GSGUITests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so this initializer rebuilds the scene and resets
    /// the engine's statics before each one; that reset keeps tests from seeing each other's state.
    /// </summary>
    private readonly GSGUI m_gui = Program.BuildScene();

    private static string label(GameObject parent, string path)
    {
        return parent.transform.Find(path).gameObject.GetComponent<UILabel>().text;
    }

    /// <summary>
    /// Reads activeSelf, not activeInHierarchy, so a child counts as shown even while its panel is
    /// hidden.
    /// </summary>
    private static bool shown(GameObject parent, string path)
    {
        return parent.transform.Find(path).gameObject.activeSelf;
    }

    /// <summary>
    /// Console.Out is restored in finally, so an action that throws cannot leave later output
    /// captured.
    /// </summary>
    private static string output(Action action)
    {
        StringWriter writer = new StringWriter();
        TextWriter previous = Console.Out;
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(previous);
        }
        return writer.ToString();
    }

    [Fact]
    public void StartShowsOnlyTheHudWithTheObjectiveCount()
    {
        // "3" is one for each Objective-tagged object that BuildScene makes; "VR: Auto" is the
        // label for an unset UseOculus.
        Assert.Equal("3", label(this.m_gui.m_hudPanel, "ObjectiveCountLabel"));
        Assert.Equal(string.Empty, label(this.m_gui.m_hudPanel, "MessageBox"));
        Assert.Equal("VR: Auto", label(this.m_gui.m_optionsPanel, "OculusButton/OculusLabel"));
        Assert.True(this.m_gui.m_hudPanel.activeSelf);
        Assert.True(this.m_gui.m_mousePanel.activeSelf);
        foreach (GameObject panel in new[] { this.m_gui.m_mainPanel, this.m_gui.m_blackoutPanel, this.m_gui.m_optionsPanel, this.m_gui.m_gameOverPanel, this.m_gui.m_confirmationPanel, this.m_gui.m_loadingPanel })
        {
            Assert.False(panel.activeSelf, panel.name);
        }
        Assert.False(shown(this.m_gui.m_mousePanel, "Cursor"));
        Assert.False(shown(this.m_gui.m_mainPanel, "Widget/ExitButton"));
        Assert.False(shown(this.m_gui.m_mainPanel, "Widget/ExtrasButton"));
        Assert.False(shown(this.m_gui.m_gameOverPanel, "ScorePage/ButtonContainer/BallroomButton"));
        Assert.False(shown(this.m_gui.m_gameOverPanel, "ScorePage/ButtonContainer/ExitButton"));
        Assert.False(shown(this.m_gui.m_optionsPanel, "OculusButton"));
    }

    [Fact]
    public void ToggleMenuPausesAndResumes()
    {
        Program.Execute(this.m_gui, "toggleMenu");
        // The one-second waits let the menu's fades finish before alpha and activeSelf are read.
        Program.Wait(1f);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(Screen.lockCursor);
        Assert.Equal(1f, this.m_gui.m_mainPanel.GetComponent<UIPanel>().alpha);
        Assert.True(shown(this.m_gui.m_mousePanel, "Cursor"));
        Program.Execute(this.m_gui, "toggleMenu");
        Program.Wait(1f);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Screen.lockCursor);
        Assert.False(this.m_gui.m_mainPanel.activeSelf);
        Assert.False(shown(this.m_gui.m_mousePanel, "Cursor"));
    }

    [Fact]
    public void YesOnTheQuitDialogQuits()
    {
        this.m_gui.exitApp();
        Assert.True(this.m_gui.m_confirmationPanel.activeSelf);
        Assert.Equal("Are you sure you want to quit?", label(this.m_gui.m_confirmationPanel, "ConfirmSection/ConfirmLabel"));
        // Quitting only prints in this engine, so the captured output shows whether it happened.
        Assert.Contains("Application.Quit", output(this.m_gui.onYesClicked));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void NoClosesTheDialogAndNothingPendingDoesNothing()
    {
        // With no dialog open, both Yes and No must print nothing and leave time running.
        Assert.Equal(string.Empty, output(this.m_gui.onYesClicked) + output(this.m_gui.onNoClicked));
        Assert.Equal(1f, Time.timeScale);
        this.m_gui.exitApp();
        // No closes the dialog without quitting; after the fade the panel is gone, and a later Yes
        // has nothing pending.
        Assert.DoesNotContain("Quit", output(this.m_gui.onNoClicked));
        Program.Wait(1f);
        Assert.False(this.m_gui.m_confirmationPanel.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain("Quit", output(this.m_gui.onYesClicked));
    }

    [Fact]
    public void GameOverCountsOnlyOnce()
    {
        // The second end call is ignored: the title stays "Game over", no blackout appears, and
        // the splatter can still be found.
        this.m_gui.showGameOver();
        this.m_gui.showWin();
        Assert.Equal(0f, Time.timeScale);
        Assert.True(this.m_gui.m_gameOverPanel.activeSelf);
        Assert.Equal("Game over", label(this.m_gui.m_gameOverPanel, "ScorePage/TitleLabel"));
        Assert.False(this.m_gui.m_blackoutPanel.activeSelf);
        Assert.NotNull(GameObject.Find("BloodSplatter"));
        this.m_gui.toggleMenu();
        this.m_gui.toggleMenu();
        Program.Wait(1f);
        Assert.True(this.m_gui.m_gameOverPanel.activeSelf);
        Assert.Equal(1f, this.m_gui.m_gameOverPanel.GetComponent<UIPanel>().alpha);
    }

    [Fact]
    public void WinDarkensAndHidesTheBloodSplatter()
    {
        this.m_gui.showWin();
        Assert.Equal("You win!", label(this.m_gui.m_gameOverPanel, "ScorePage/TitleLabel"));
        Assert.True(this.m_gui.m_blackoutPanel.activeSelf);
        Assert.Null(GameObject.Find("BloodSplatter"));
    }

    [Fact]
    public void PlayTimeCountsOnlyWhileNotPaused()
    {
        this.m_gui.startPlay();
        Engine.Step(0.5f);
        Engine.Step(0.75f);
        this.m_gui.toggleMenu();
        Engine.Step(2f);
        this.m_gui.toggleMenu();
        Engine.Step(0.25f);
        this.m_gui.showGameOver();
        // The expected 1.500 is 0.5 + 0.75 + 0.25: the 2-second step taken between the two
        // toggleMenu calls adds nothing.
        Assert.Equal("00:01.500", label(this.m_gui.m_gameOverPanel, "ScorePage/TimeLabel"));
    }

    [Fact]
    public void TimeStringAddsHoursOnlyAfterAnHour()
    {
        // 3725.5 s is 1 h, 2 min and 5.5 s; 65.25 s is under an hour, so no hour field appears.
        Assert.Equal("1:02:05.500", GSGUI.getTimeString(3725.5f));
        Assert.Equal("01:05.250", GSGUI.getTimeString(65.25f));
    }

    [Fact]
    public void BlackoutDarkensFogAndSwitchesGlowOff()
    {
        GSPlayer player = GameObject.Find("Player").GetComponent<GSPlayer>();
        this.m_gui.showBlackout(true);
        // After half a second the fog is fully black and both glow switches are off; turning the
        // blackout off restores the grey set in BuildScene.
        Program.Wait(0.5f);
        Assert.True(this.m_gui.m_blackoutPanel.activeSelf);
        Assert.Equal(Color.black, RenderSettings.fogColor);
        Assert.False(player.m_glowObject.activeSelf);
        Assert.False(Glow11Camera.GlowEnabled);
        this.m_gui.showBlackout(false);
        Program.Wait(0.5f);
        Assert.False(this.m_gui.m_blackoutPanel.activeSelf);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), RenderSettings.fogColor);
        Assert.True(player.m_glowObject.activeSelf);
        Assert.True(Glow11Camera.GlowEnabled);
    }

    /// <summary>
    /// Without a texture argument the "blank" texture from BuildScene stays; with one, the typed
    /// word names the new texture.
    /// </summary>
    [Theory]
    [InlineData("showLoading Loading", "blank")]
    [InlineData("showLoading Loading tex", "tex")]
    public void LoadingShowsOverABlackoutAndReplacesTheTextureOnlyWhenGiven(string command, string texture)
    {
        Program.Execute(this.m_gui, command);
        Assert.True(this.m_gui.m_loadingPanel.activeSelf);
        Assert.True(this.m_gui.m_blackoutPanel.activeSelf);
        Assert.Equal(texture, this.m_gui.m_loadingPanel.transform.Find("Background").gameObject.GetComponent<UITexture>().mainTexture.name);
    }

    [Fact]
    public void ReloadLevelClearsFogAtOnceAndRestarts()
    {
        this.m_gui.showBlackout(true);
        Program.Wait(0.5f);
        // No wait comes first: reloading restores the level fog at once and prints the LoadLevel
        // call for level 0, the initial value of Application.loadedLevel.
        Assert.Contains("LoadLevel 0", output(this.m_gui.reloadLevel));
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), RenderSettings.fogColor);
    }

    /// <summary>
    /// Counts below zero show no icons, and counts above three show all three.
    /// </summary>
    [Theory]
    [InlineData(2, true, true, false)]
    [InlineData(-1, false, false, false)]
    [InlineData(4, true, true, true)]
    public void LifeIconsFollowTheCount(int lives, bool life1, bool life2, bool life3)
    {
        Program.Execute(this.m_gui, "setLifeCount " + lives);
        Assert.Equal(new[] { life1, life2, life3 }, new[] { shown(this.m_gui.m_hudPanel, "LifeContainer/Life1"), shown(this.m_gui.m_hudPanel, "LifeContainer/Life2"), shown(this.m_gui.m_hudPanel, "LifeContainer/Life3") });
    }

    [Fact]
    public void HudShowsObjectivesAndMessages()
    {
        this.m_gui.setObjectiveCount(1);
        this.m_gui.showMessage("Find the key");
        Assert.Equal("1", label(this.m_gui.m_hudPanel, "ObjectiveCountLabel"));
        Assert.Equal("Find the key", label(this.m_gui.m_hudPanel, "MessageBox"));
        this.m_gui.hideMessage();
        Assert.Equal(string.Empty, label(this.m_gui.m_hudPanel, "MessageBox"));
    }

    [Fact]
    public void ToggleOculusCyclesAutoOnOffAuto()
    {
        GSPlayer player = GameObject.Find("Player").GetComponent<GSPlayer>();
        // From the unset value 2 (Auto), toggling goes to On, Off and back to Auto; with no
        // headset, only On uses the VR rig.
        string[] labels = { "VR: On", "VR: Off", "VR: Auto" };
        bool[] vr = { true, false, false };
        for (int i = 0; i < 3; i++)
        {
            this.m_gui.toggleOculus();
            Assert.Equal(labels[i], label(this.m_gui.m_optionsPanel, "OculusButton/OculusLabel"));
            Assert.Equal(vr[i], player.m_vrCameraRig.activeSelf);
            Assert.Equal(!vr[i], player.m_normalCamera.activeSelf);
        }
        Assert.Equal(2, PlayerPrefs.GetInt("UseOculus", -1));
    }

    [Fact]
    public void AutoUsesTheVrRigWhenAHeadsetIsPresent()
    {
        // A stored 1 is Off, so one toggle gives Auto, which picks the VR rig because a headset is
        // now present.
        VRDevice.isPresent = true;
        PlayerPrefs.SetInt("UseOculus", 1);
        this.m_gui.toggleOculus();
        Assert.True(GameObject.Find("Player").GetComponent<GSPlayer>().m_vrCameraRig.activeSelf);
    }

    [Fact]
    public void ManualSizeMinusOneTurnsClippingOff()
    {
        // A width of -1 turns clipping off, and the game-over panel's region falls back to the
        // full 1280 by 720 screen.
        this.m_gui.setManualSize(-1, 0);
        Assert.Equal(UIDrawCall.Clipping.None, this.m_gui.m_hudPanel.GetComponent<UIPanel>().clipping);
        Assert.Equal(UIDrawCall.Clipping.None, this.m_gui.m_mousePanel.GetComponent<UIPanel>().clipping);
        Assert.Equal(new Vector4(0f, 0f, Screen.width, Screen.height), this.m_gui.m_gameOverPanel.GetComponent<UIPanel>().baseClipRegion);
    }

    [Fact]
    public void ManualSizeConstrainsEveryPanel()
    {
        Program.Execute(this.m_gui, "setManualSize 800 600");
        foreach (GameObject panel in new[] { this.m_gui.m_hudPanel, this.m_gui.m_mainPanel, this.m_gui.m_blackoutPanel, this.m_gui.m_optionsPanel, this.m_gui.m_gameOverPanel, this.m_gui.m_confirmationPanel, this.m_gui.m_loadingPanel, this.m_gui.m_mousePanel })
        {
            Assert.Equal(new Vector4(0f, 0f, 800f, 600f), panel.GetComponent<UIPanel>().baseClipRegion);
        }
        // Only the confirmation panel's clipping mode is checked here; every panel's region takes
        // the typed size.
        Assert.Equal(UIDrawCall.Clipping.ConstrainButDontClip, this.m_gui.m_confirmationPanel.GetComponent<UIPanel>().clipping);
    }

    [Theory]
    [InlineData("OpenKickstarter", "crowdfunding.example")]
    [InlineData("OpenSteamGreenlight", "community.example")]
    public void WebLinksOpenInTheBrowser(string command, string site)
    {
        string said = output(() => Program.Execute(this.m_gui, command));
        Assert.Contains("ExternalEval: window.open('http", said);
        Assert.Contains(site, said);
    }

    [Fact]
    public void PanelsFadeOutWhileThePauseGoesOn()
    {
        // After 2 s the main panel has faded out behind the quit dialog, which stays up while the
        // pause continues.
        Program.Execute(this.m_gui, "toggleMenu");
        Program.Execute(this.m_gui, "exitApp");
        Program.Wait(2f);
        Assert.False(this.m_gui.m_mainPanel.activeSelf);
        Assert.True(this.m_gui.m_confirmationPanel.activeSelf);
    }

    [Fact]
    public void BlackoutFadesToRedWhenAsked()
    {
        // The second argument asks for red fog; the test expects the fade to be complete after one
        // second of waiting.
        Program.Execute(this.m_gui, "showBlackout true true");
        Program.Wait(1f);
        Assert.Equal(Color.red, RenderSettings.fogColor);
    }

    [Fact]
    public void MessageHidesAfterItsDurationAndANewerOneRestartsTheWait()
    {
        // Hello is replaced 1.5 s in; 1 s later Again still shows, so Hello's 2-second timer did
        // not clear it, and about 2.5 s after Again it is gone.
        Program.Execute(this.m_gui, "showMessage Hello 2");
        Program.Wait(1.5f);
        Program.Execute(this.m_gui, "showMessage Again 2");
        Program.Wait(1f);
        Assert.Equal("Again", label(this.m_gui.m_hudPanel, "MessageBox"));
        Program.Wait(1.5f);
        Assert.Equal(string.Empty, label(this.m_gui.m_hudPanel, "MessageBox"));
    }
}
