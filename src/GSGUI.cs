/*
 * Drives the in-game UI: a pause menu, a yes/no confirmation dialog, game-over and win screens, a
 * loading screen, a screen blackout, timed messages and HUD counters. Start caches the panels and
 * labels it finds by name and hides the modal panels. Methods such as toggleMenu, showConfirmation
 * and showGameOver set state flags and then call updateGuiState. updateGuiState pauses or resumes
 * time, fades every modal panel out and fades the chosen ones back in. The fade coroutines run on
 * real time and share the m_fadingOut set, through which activatePanel cancels a fade-out that is
 * still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GSGUI : MonoBehaviour
{
    /// <summary>
    /// Receives true when the player answers Yes and false for No.
    /// </summary>
    public delegate void ConfirmationDelegate(bool confirmed);

    /// <summary>
    /// Starts a half-second fade-out on each of the five modal panels. The HUD, blackout and mouse
    /// panels are not touched. updateGuiState relies on activatePanel cancelling these fades for
    /// the panels that should stay up.
    /// </summary>
    private void disableAll()
    {
        this.deactivatePanel(this.m_mainPanel, this.m_mainPanelComp, 0.5f);
        this.deactivatePanel(this.m_optionsPanel, this.m_optionsPanelComp, 0.5f);
        this.deactivatePanel(this.m_gameOverPanel, this.m_gameOverPanelComp, 0.5f);
        this.deactivatePanel(this.m_confirmationPanel, this.m_confirmationPanelComp, 0.5f);
        this.deactivatePanel(this.m_loadingPanel, this.m_loadingPanelComp, 0.5f);
    }

    /// <summary>
    /// Only starts a fade when the object is inactive in the hierarchy. A panel that is already
    /// showing is not faded again, and a fade-out still running on it, such as the one disableAll
    /// has just started, stops with the panel at full alpha.
    /// </summary>
    protected void activatePanel(GameObject obj, UIPanel panel, float time)
    {
        if (!obj.activeInHierarchy)
        {
            obj.SetActive(true);
            base.StartCoroutine(this.fadeIn(panel, time));
        }
        this.m_fadingOut.Remove(panel);
    }

    /// <summary>
    /// activeSelf stays true for the whole fade, because fadeOut deactivates the object only at the
    /// end. A second call during a fade therefore starts another coroutine. The panel is held in
    /// the set only once, so only one coroutine's Remove succeeds and deactivates it.
    /// </summary>
    protected void deactivatePanel(GameObject obj, UIPanel panel, float time)
    {
        if (obj.activeSelf)
        {
            base.StartCoroutine(this.fadeOut(obj, panel, time));
        }
    }

    /// <summary>
    /// Quits only after the player picks Yes in the dialog; No just closes it.
    /// </summary>
    public void exitApp()
    {
        this.showConfirmation("Are you sure you want to quit?", this.onConfirmExitApp);
    }

    /// <summary>
    /// Uses realtimeSinceStartup rather than deltaTime, because Time.timeScale is 0 while paused.
    /// For example, with time 0.5 and a 0.1 s real frame, alpha rises by 0.2 per frame and reaches
    /// 1 after about five frames. Min keeps it from passing 1.
    /// </summary>
    protected IEnumerator fadeIn(UIPanel panel, float time)
    {
        panel.alpha = 0f;
        while (panel.alpha < 1f)
        {
            float lastTime = Time.realtimeSinceStartup;
            yield return 0;
            panel.alpha = Mathf.Min(1f, panel.alpha + ((Time.realtimeSinceStartup - lastTime) / time));
        }
    }

    /// <summary>
    /// Fades the panel down to 0 alpha and only then deactivates the object, so it stays visible
    /// during the fade. Like fadeIn, it uses real time, so it goes on while the game is paused.
    /// </summary>
    protected IEnumerator fadeOut(GameObject obj, UIPanel panel, float time)
    {
        this.m_fadingOut.Add(panel);
        panel.alpha = 1f;
        while (panel.alpha > 0f && this.m_fadingOut.Contains(panel))
        {
            float lastTime = Time.realtimeSinceStartup;
            yield return 0;
            // Once activatePanel has taken the panel out of m_fadingOut, the fade stops at full alpha.
            panel.alpha = this.m_fadingOut.Contains(panel) ? Mathf.Max(0f, panel.alpha - ((Time.realtimeSinceStartup - lastTime) / time)) : 1f;
        }
        // Remove is true only if no activatePanel call cancelled this fade. The object check skips
        // a GameObject that was destroyed during the fade.
        if (this.m_fadingOut.Remove(panel) && obj)
        {
            obj.SetActive(false);
        }
    }

    /// <summary>
    /// Minutes, seconds and milliseconds come from the TimeSpan components, so minutes wrap at 60,
    /// and whole hours are prefixed only from one hour up. For example, 90.25 gives "01:30.250",
    /// and 3725.5 gives "1:02:05.500".
    /// </summary>
    public static string getTimeString(float timeElapsed)
    {
        TimeSpan span = TimeSpan.FromSeconds(timeElapsed);
        string str = string.Format("{0:00}:{1:00}.{2:000}", span.Minutes, span.Seconds, span.Milliseconds);
        if (span.TotalHours >= 1.0)
        {
            str = Math.Floor(span.TotalHours) + ":" + str;
        }
        return str;
    }

    /// <summary>
    /// showMessage schedules this through Invoke and CancelInvoke by its name as a string, so
    /// renaming it breaks the timed hide.
    /// </summary>
    public void hideMessage()
    {
        this.m_messageBox.text = string.Empty;
    }

    /// <summary>
    /// Runs JavaScript in the hosting web page to open a new browser window. It has an effect only
    /// when the game runs inside a browser page.
    /// </summary>
    public void OpenKickstarter()
    {
        Application.ExternalEval("window.open('https://crowdfunding.example/projects/studio/game')");
    }

    public void OpenSteamGreenlight()
    {
        Application.ExternalEval("window.open('http://community.example/sharedfiles/filedetails/?id=100000000')");
    }

    private void onConfirmExitApp(bool confirmed)
    {
        if (confirmed)
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// Does nothing unless a confirmation is pending. After the callback, toggleMenu flips
    /// m_showingMenu, which showConfirmation set to true, so the dialog and the menu both close and
    /// the game resumes.
    /// </summary>
    public void onNoClicked()
    {
        if (this.m_callback != null)
        {
            this.m_callback.Invoke(false);
            this.m_callback = null;
            this.toggleMenu();
        }
    }

    public void onYesClicked()
    {
        if (this.m_callback != null)
        {
            this.m_callback.Invoke(true);
            this.m_callback = null;
            this.toggleMenu();
        }
    }

    /// <summary>
    /// The fog blackout is cleared at once, with a zero duration, before the player restarts the
    /// level.
    /// </summary>
    public void reloadLevel()
    {
        FogSettings.TweenBlackoutOut(0f);
        this.m_player.restartLevel();
    }

    /// <summary>
    /// Each icon shows when the count reaches its number. 2 shows the first two, 0 or less hides
    /// all, and anything above 3 still shows three.
    /// </summary>
    public void setLifeCount(int numLives)
    {
        this.m_life1.SetActive(numLives >= 1);
        this.m_life2.SetActive(numLives >= 2);
        this.m_life3.SetActive(numLives >= 3);
    }

    /// <summary>
    /// A width of -1 turns clipping off on seven panels and ignores height. In that branch the
    /// game-over panel only gets a full-screen clip region, and its clipping mode is left as is.
    /// Any other width gives all eight panels a width-by-height region at the origin, constrained
    /// but not clipped.
    /// </summary>
    public void setManualSize(int width, int height)
    {
        if (width == -1)
        {
            this.m_hudPanelComp.clipping = UIDrawCall.Clipping.None;
            this.m_mainPanelComp.clipping = UIDrawCall.Clipping.None;
            this.m_blackoutPanelComp.clipping = UIDrawCall.Clipping.None;
            this.m_optionsPanelComp.clipping = UIDrawCall.Clipping.None;
            this.m_confirmationPanelComp.clipping = UIDrawCall.Clipping.None;
            this.m_loadingPanelComp.clipping = UIDrawCall.Clipping.None;
            this.m_mousePanelComp.clipping = UIDrawCall.Clipping.None;
            this.m_gameOverPanelComp.baseClipRegion = new Vector4(0f, 0f, Screen.width, Screen.height);
        }
        else
        {
            Vector4 vector = new Vector4(0f, 0f, width, height);
            this.m_hudPanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
            this.m_mainPanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
            this.m_blackoutPanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
            this.m_optionsPanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
            this.m_confirmationPanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
            this.m_loadingPanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
            this.m_mousePanelComp.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
            this.m_hudPanelComp.baseClipRegion = vector;
            this.m_mainPanelComp.baseClipRegion = vector;
            this.m_blackoutPanelComp.baseClipRegion = vector;
            this.m_optionsPanelComp.baseClipRegion = vector;
            this.m_gameOverPanelComp.baseClipRegion = vector;
            this.m_confirmationPanelComp.baseClipRegion = vector;
            this.m_loadingPanelComp.baseClipRegion = vector;
            this.m_mousePanelComp.baseClipRegion = vector;
        }
    }

    /// <summary>
    /// Start seeds this with the number of objects tagged "Objective" in the scene.
    /// </summary>
    public void setObjectiveCount(int numLeft)
    {
        this.m_objectiveCountLabel.text = numLeft.ToString();
    }

    /// <summary>
    /// The blackout fades in and out over 0.25 s. Glow is switched off on both the player and the
    /// camera while the screen is dark, and back on when it clears. The fog fades to red with
    /// fadeToRed, else to black.
    /// </summary>
    public void showBlackout(bool show, bool fadeToRed = false)
    {
        if (show)
        {
            this.activatePanel(this.m_blackoutPanel, this.m_blackoutPanelComp, 0.25f);
            FogSettings.TweenBlackoutIn(fadeToRed ? Color.red : Color.black, 0.25f);
            this.m_player.EnableGlow(false);
            Glow11Camera.GlowEnabled = false;
        }
        else
        {
            FogSettings.TweenBlackoutOut(0.25f);
            this.deactivatePanel(this.m_blackoutPanel, this.m_blackoutPanelComp, 0.25f);
            this.m_player.EnableGlow(true);
            Glow11Camera.GlowEnabled = true;
        }
    }

    /// <summary>
    /// Also sets m_showingMenu, so the game pauses while the dialog is up. The callback is kept
    /// until Yes or No is clicked, or until toggleMenu discards it without calling it.
    /// </summary>
    public void showConfirmation(string text, ConfirmationDelegate callback)
    {
        this.m_showingConfirm = true;
        this.m_showingMenu = true;
        this.m_confirmLabel.text = text;
        this.m_callback = callback;
        this.updateGuiState();
    }

    /// <summary>
    /// The flag makes repeat calls, and a later showWin, do nothing.
    /// </summary>
    public void showGameOver()
    {
        if (!this.m_showingGameOver)
        {
            this.m_showingGameOver = true;
            this.updateGameOverText(false);
            this.updateGuiState();
        }
    }

    /// <summary>
    /// A given texture replaces the one on the loading panel's "Background" child. The screen is
    /// blacked out before updateGuiState shows the loading panel.
    /// </summary>
    public void showLoading(string text, Texture loadingTexture = null)
    {
        this.m_loading = true;
        if (loadingTexture != null)
        {
            this.m_loadingPanel.transform.FindChild("Background").gameObject.GetComponent<UITexture>().mainTexture = loadingTexture;
        }
        this.showBlackout(true, false);
        this.updateGuiState();
    }

    /// <summary>
    /// The text is hidden after `duration` seconds. A newer message restarts that wait, so an
    /// older message's time never clears it.
    /// </summary>
    public void showMessage(string text, float duration = 5f)
    {
        this.m_messageBox.text = text;
        base.CancelInvoke("hideMessage");
        base.Invoke("hideMessage", duration);
    }

    /// <summary>
    /// The blood splatter object is looked up by name only while it is not yet cached, and hidden
    /// if found. It shares the m_showingGameOver guard with showGameOver, so only the first of the
    /// two takes effect.
    /// </summary>
    public void showWin()
    {
        if (!this.m_showingGameOver)
        {
            this.activatePanel(this.m_blackoutPanel, this.m_blackoutPanelComp, 0.25f);
            if (this.m_bloodSplatter == null)
            {
                this.m_bloodSplatter = GameObject.Find("BloodSplatter");
            }
            if (this.m_bloodSplatter != null)
            {
                this.m_bloodSplatter.SetActive(false);
            }
            this.m_showingGameOver = true;
            this.updateGameOverText(true);
            this.updateGuiState();
        }
    }

    /// <summary>
    /// Needs scene objects named Player, ObjectiveCountLabel, MessageBox, LifeContainer and Cursor,
    /// plus the named children below. A missing player component is only logged, and setup carries
    /// on.
    /// </summary>
    private void Start()
    {
        this.m_playerObject = GameObject.Find("Player");
        this.m_player = this.m_playerObject.GetComponent<GSPlayer>();
        if (this.m_player == null)
        {
            Debug.Log("object named 'Player' needs a GSPlayer component");
        }
        this.m_hudPanelComp = this.m_hudPanel.GetComponent<UIPanel>();
        this.m_mainPanelComp = this.m_mainPanel.GetComponent<UIPanel>();
        this.m_blackoutPanelComp = this.m_blackoutPanel.GetComponent<UIPanel>();
        this.m_optionsPanelComp = this.m_optionsPanel.GetComponent<UIPanel>();
        this.m_gameOverPanelComp = this.m_gameOverPanel.GetComponent<UIPanel>();
        this.m_confirmationPanelComp = this.m_confirmationPanel.GetComponent<UIPanel>();
        this.m_loadingPanelComp = this.m_loadingPanel.GetComponent<UIPanel>();
        this.m_mousePanelComp = this.m_mousePanel.GetComponent<UIPanel>();
        this.m_objectiveCountLabel = GameObject.Find("ObjectiveCountLabel").GetComponent<UILabel>();
        this.m_blackoutBackground = this.m_blackoutPanel.transform.FindChild("Background").gameObject;
        this.setObjectiveCount(GameObject.FindGameObjectsWithTag("Objective").Length);
        Transform confirmSection = this.m_confirmationPanel.transform.Find("ConfirmSection");
        this.m_confirmLabel = confirmSection.Find("ConfirmLabel").gameObject.GetComponent<UILabel>();
        this.m_messageBox = GameObject.Find("MessageBox").GetComponent<UILabel>();
        this.hideMessage();
        this.m_oculusLabel = this.m_optionsPanel.transform.Find("OculusButton/OculusLabel").gameObject.GetComponent<UILabel>();
        this.updateOculusButton();
        // Modal panels start inactive, so the first activatePanel on each one takes its fade-in
        // path.
        this.m_mainPanel.SetActive(false);
        this.m_blackoutPanel.SetActive(false);
        this.m_optionsPanel.SetActive(false);
        this.m_gameOverPanel.SetActive(false);
        this.m_confirmationPanel.SetActive(false);
        this.m_loadingPanel.SetActive(false);
        Transform lifeParent = GameObject.Find("LifeContainer").transform;
        this.m_life1 = lifeParent.Find("Life1").gameObject;
        this.m_life2 = lifeParent.Find("Life2").gameObject;
        this.m_life3 = lifeParent.Find("Life3").gameObject;
        if (!this.m_showHud)
        {
            this.m_hudPanel.SetActive(false);
        }
        this.m_mousePanel.SetActive(true);
        this.m_cursor = GameObject.Find("Cursor");
        this.m_cursor.SetActive(false);
        // Certain buttons on the score page, the main menu and the options panel are hidden for
        // this build of the UI.
        Transform buttonParent = this.m_gameOverPanel.transform.FindChild("ScorePage/ButtonContainer");
        buttonParent.FindChild("BallroomButton").gameObject.SetActive(false);
        buttonParent.FindChild("ExitButton").gameObject.SetActive(false);
        buttonParent = this.m_mainPanel.transform.FindChild("Widget");
        buttonParent.FindChild("ExitButton").gameObject.SetActive(false);
        buttonParent.FindChild("ExtrasButton").gameObject.SetActive(false);
        this.m_optionsPanel.transform.FindChild("OculusButton").gameObject.SetActive(false);
    }

    public void startPlay()
    {
        // Update keeps adding to this timer, and the game-over and win screens report it.
        this.m_timeElapsed = 0f;
    }

    /// <summary>
    /// Closing the menu also drops any pending confirmation without calling it back. Opening it
    /// resets the options panel's alpha, which an earlier fade-out may have left at 0.
    /// </summary>
    public void toggleMenu()
    {
        this.m_showingMenu = !this.m_showingMenu;
        this.m_showingConfirm = false;
        if (this.m_showingMenu)
        {
            this.m_optionsPanelComp.alpha = 1f;
        }
        this.m_callback = null;
        this.updateGuiState();
    }

    /// <summary>
    /// Cycles the stored setting 2, 0, 1, then back to 2, where an unset key counts as 2. Any other
    /// stored value is left unchanged.
    /// </summary>
    public void toggleOculus()
    {
        int useOculus = PlayerPrefs.GetInt("UseOculus", 2);
        switch (useOculus)
        {
            case 2:
                PlayerPrefs.SetInt("UseOculus", 0);
                break;

            case 0:
                PlayerPrefs.SetInt("UseOculus", 1);
                break;

            case 1:
                PlayerPrefs.SetInt("UseOculus", 2);
                break;
        }
        this.updateOculusButton();
        this.m_player.checkForOculus();
    }

    private void updateGameOverText(bool isWin)
    {
        this.m_gameOverPanel.GetComponent<ScoreController>().updateGameOverText(this.m_player, isWin, this.m_timeElapsed);
    }

    /// <summary>
    /// Order matters here. disableAll first starts fade-outs on every modal panel, then
    /// activatePanel cancels them for the panels that should stay. A panel still showing keeps full
    /// alpha instead of flickering. The confirmation dialog takes priority over the main menu, and
    /// the game-over panel shows only while the menu is closed.
    /// </summary>
    private void updateGuiState()
    {
        bool paused = this.m_showingMenu || this.m_showingGameOver;
        this.m_player.onPause(paused);
        this.disableAll();
        if (this.m_loading)
        {
            Debug.Log("blah");
            this.activatePanel(this.m_loadingPanel, this.m_loadingPanelComp, 0.1f);
        }
        if (paused)
        {
            // Scaled time stops, which halts Update's timer and game motion, while the UI fades
            // keep running on real time.
            Time.timeScale = 0f;
        }
        else
        {
            Time.timeScale = 1f;
        }
        if (this.m_showingConfirm)
        {
            this.activatePanel(this.m_confirmationPanel, this.m_confirmationPanelComp, 0.5f);
        }
        else if (this.m_showingMenu)
        {
            this.activatePanel(this.m_mainPanel, this.m_mainPanelComp, 0.5f);
        }
        if (this.m_showingGameOver && !this.m_showingMenu)
        {
            this.activatePanel(this.m_gameOverPanel, this.m_gameOverPanelComp, 0.5f);
        }
        this.m_cursor.SetActive(paused);
    }

    /// <summary>
    /// Maps the stored setting to the label text: 2 shows Auto, 1 shows Off and 0 shows On. The
    /// label is found again by path if Start had not cached it.
    /// </summary>
    protected void updateOculusButton()
    {
        int useOculus = PlayerPrefs.GetInt("UseOculus", 2);
        if (this.m_oculusLabel == null)
        {
            this.m_oculusLabel = GameObject.Find("OculusButton/OculusLabel").GetComponent<UILabel>();
        }
        switch (useOculus)
        {
            case 2:
                this.m_oculusLabel.text = "VR: Auto";
                break;

            case 1:
                this.m_oculusLabel.text = "VR: Off";
                break;

            case 0:
                this.m_oculusLabel.text = "VR: On";
                break;
        }
    }

    private void Update()
    {
        // deltaTime is scaled, so time spent paused or in menus is not counted.
        this.m_timeElapsed += Time.deltaTime;
    }

    public GameObject m_gameOverPanel;
    public GameObject m_hudPanel;
    /// <summary>
    /// When false, Start hides the HUD panel.
    /// </summary>
    public bool m_showHud;
    public GameObject m_mainPanel;
    public GameObject m_blackoutPanel;
    public GameObject m_optionsPanel;
    public GameObject m_confirmationPanel;
    public GameObject m_loadingPanel;
    public GameObject m_mousePanel;
    private GameObject m_cursor;
    private UIPanel m_hudPanelComp;
    private UIPanel m_mainPanelComp;
    private UIPanel m_blackoutPanelComp;
    private UIPanel m_optionsPanelComp;
    private UIPanel m_gameOverPanelComp;
    private UIPanel m_confirmationPanelComp;
    private UIPanel m_loadingPanelComp;
    private UIPanel m_mousePanelComp;
    private GameObject m_life1;
    private GameObject m_life2;
    private GameObject m_life3;
    private UILabel m_objectiveCountLabel;
    private UILabel m_messageBox;
    private GameObject m_blackoutBackground;
    private UILabel m_confirmLabel;
    private GameObject m_bloodSplatter;
    private UILabel m_oculusLabel;
    /// <summary>
    /// These flags are read together by updateGuiState. Menu or game over means paused, and loading
    /// adds the loading panel.
    /// </summary>
    private bool m_showingMenu;
    private bool m_showingGameOver;
    private bool m_showingConfirm;
    private bool m_loading;
    /// <summary>
    /// Pending confirmation handler, which is null when no dialog awaits an answer. Yes and No
    /// ignore clicks while it is null.
    /// </summary>
    private ConfirmationDelegate m_callback;
    private float m_timeElapsed;
    private GameObject m_playerObject;
    private GSPlayer m_player;
    /// <summary>
    /// Panels whose fade-out is in progress. activatePanel removes a panel to cancel its fade, and
    /// fadeOut deactivates the object only if the panel is still present at the end.
    /// </summary>
    private HashSet<UIPanel> m_fadingOut = new HashSet<UIPanel>();
}
