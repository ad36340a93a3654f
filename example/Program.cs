// The example host: does the engine's part for src/GSGUI.cs. It builds the scene that the game would
// load, steps frames, and runs typed commands (a GSGUI method and its arguments, or `wait S`).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// One frame of simulated time; BuildScene, Execute and Wait all step by this amount.
    /// </summary>
    public const float FrameTime = 1f / 30f;

    public static void Main()
    {
        GSGUI gui = Program.BuildScene();
        Console.Write(Program.describeScreen());
        string line;
        // ReadLine gives null at end of input, which ends the session; each line prints either a
        // screen or one error line.
        while ((line = Console.ReadLine()) != null)
        {
            Console.Write(Program.Execute(gui, line));
        }
    }

    /// <summary>
    /// Empties the engine, builds the scene that GSGUI.Start looks up, and steps one frame so that
    /// Start runs.
    /// </summary>
    public static GSGUI BuildScene()
    {
        Engine.Reset();
        // Set after Engine.Reset, which makes the fog black, and before the frame step, so this
        // grey is what the scene's Start methods find; the tests expect the fog to return to it
        // after a blackout.
        RenderSettings.fogColor = new Color(0.5f, 0.5f, 0.5f);
        GSPlayer player = new GameObject("Player").AddComponent<GSPlayer>();
        player.m_glowObject = Program.child(player.gameObject, "Glow");
        player.m_vrCameraRig = Program.child(player.gameObject, "VRCameraRig");
        player.m_vrCameraRig.SetActive(false);
        player.m_normalCamera = Program.child(player.gameObject, "Camera");
        new GameObject("Fog").AddComponent<FogSettings>();
        // The tests expect the objective count to read 3 after Start, one for each tagged object.
        for (int i = 1; i <= 3; i++)
        {
            new GameObject("Objective" + i).tag = "Objective";
        }
        new GameObject("BloodSplatter");
        GSGUI gui = new GameObject("GUI").AddComponent<GSGUI>();
        gui.m_showHud = true;
        gui.m_hudPanel = Program.panel(gui, "HUD");
        Program.label(gui.m_hudPanel, "ObjectiveCountLabel");
        Program.label(gui.m_hudPanel, "MessageBox");
        GameObject lives = Program.child(gui.m_hudPanel, "LifeContainer");
        Program.child(lives, "Life1");
        Program.child(lives, "Life2");
        Program.child(lives, "Life3");
        gui.m_mainPanel = Program.panel(gui, "MainPanel");
        GameObject widget = Program.child(gui.m_mainPanel, "Widget");
        Program.child(widget, "ExitButton");
        Program.child(widget, "ExtrasButton");
        gui.m_blackoutPanel = Program.panel(gui, "BlackoutPanel");
        Program.child(gui.m_blackoutPanel, "Background");
        gui.m_optionsPanel = Program.panel(gui, "OptionsPanel");
        Program.label(Program.child(gui.m_optionsPanel, "OculusButton"), "OculusLabel");
        gui.m_gameOverPanel = Program.panel(gui, "GameOverPanel");
        ScoreController score = gui.m_gameOverPanel.AddComponent<ScoreController>();
        GameObject scorePage = Program.child(gui.m_gameOverPanel, "ScorePage");
        score.m_titleLabel = Program.label(scorePage, "TitleLabel");
        score.m_timeLabel = Program.label(scorePage, "TimeLabel");
        GameObject buttons = Program.child(scorePage, "ButtonContainer");
        Program.child(buttons, "BallroomButton");
        Program.child(buttons, "ExitButton");
        gui.m_confirmationPanel = Program.panel(gui, "ConfirmationPanel");
        Program.label(Program.child(gui.m_confirmationPanel, "ConfirmSection"), "ConfirmLabel");
        gui.m_loadingPanel = Program.panel(gui, "LoadingPanel");
        // The art is missing: a blank placeholder texture stands in for the loading background.
        Program.child(gui.m_loadingPanel, "Background").AddComponent<UITexture>().mainTexture = new Texture { name = "blank" };
        gui.m_mousePanel = Program.panel(gui, "MousePanel");
        Program.child(gui.m_mousePanel, "Cursor");
        // Runs Start on each behaviour in creation order, so FogSettings starts before GSGUI.
        Engine.Step(Program.FrameTime);
        return gui;
    }

    /// <summary>
    /// Runs one typed command, steps one frame and returns what a player sees, or a one-line error.
    /// </summary>
    public static string Execute(GSGUI gui, string line)
    {
        // Splitting drops empty entries, so extra spaces are harmless but no argument can hold a
        // space: "showMessage Hello 2" is a method name and two arguments.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            if (words.Length == 0)
            {
                throw new ArgumentException("no command");
            }
            if (words[0] == "wait")
            {
                // A missing or unparsable number throws and becomes an error line; the invariant
                // culture makes the decimal mark a dot.
                Program.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
            }
            else
            {
                // DeclaredOnly keeps inherited members such as MonoBehaviour.Invoke out of reach;
                // an overloaded name makes GetMethod throw AmbiguousMatchException, which is
                // reported as an error.
                MethodInfo method = typeof(GSGUI).GetMethod(words[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (method == null)
                {
                    throw new ArgumentException("unknown command " + words[0]);
                }
                ParameterInfo[] parameters = method.GetParameters();
                // Too many words is an error; too few is allowed, because argument fills each
                // missing one from its default or reports it missing.
                if (words.Length - 1 > parameters.Length)
                {
                    throw new ArgumentException(words[0] + " takes " + parameters.Length + " arguments");
                }
                object[] args = parameters.Select((parameter, i) => Program.argument(parameter, words.ElementAtOrDefault(i + 1))).ToArray();
                method.Invoke(gui, args);
            }
        }
        catch (Exception e)
        {
            // Invoke wraps an exception from the GSGUI method in TargetInvocationException, so the
            // inner message is the one shown; on error no frame is stepped.
            return "error: " + (e.InnerException ?? e).Message + Environment.NewLine;
        }
        Engine.Step(Program.FrameTime);
        return Program.describeScreen();
    }

    public static void Wait(float seconds)
    {
        // Steps whole frames until the total reaches seconds, rounding up: 0.05 s runs two frames,
        // and zero or less runs none. Real time advances even while timeScale is 0.
        for (float waited = 0f; waited < seconds; waited += Program.FrameTime)
        {
            Engine.Step(Program.FrameTime);
        }
    }

    private static object argument(ParameterInfo parameter, string word)
    {
        if (word == null)
        {
            if (!parameter.HasDefaultValue)
            {
                throw new ArgumentException("missing " + parameter.Name);
            }
            return parameter.DefaultValue;
        }
        // Nothing is loaded: the word only names a new Texture, which the tests read back from
        // mainTexture.name.
        if (parameter.ParameterType == typeof(Texture))
        {
            return new Texture { name = word };
        }
        // Other types use Convert.ChangeType in the invariant culture, e.g. "800" to int or "true"
        // to bool; text that cannot be converted throws, and Execute reports it.
        return Convert.ChangeType(word, parameter.ParameterType, CultureInfo.InvariantCulture);
    }

    private static GameObject child(GameObject parent, string name)
    {
        GameObject obj = new GameObject(name);
        // Setting parent registers the child with the parent's transform, which Transform.Find
        // paths such as "Widget/ExitButton" walk.
        obj.transform.parent = parent.transform;
        return obj;
    }

    private static GameObject panel(GSGUI gui, string name)
    {
        GameObject obj = Program.child(gui.gameObject, name);
        obj.AddComponent<UIPanel>();
        return obj;
    }

    private static UILabel label(GameObject parent, string name)
    {
        return Program.child(parent, name).AddComponent<UILabel>();
    }

    private static string describeScreen()
    {
        StringBuilder screen = new StringBuilder();
        // Creation order keeps each label after the panel it was built under; objects that are
        // inactive or under an inactive parent are skipped.
        foreach (GameObject obj in Engine.s_objects.Where(obj => obj.activeInHierarchy))
        {
            if (obj.GetComponent<UIPanel>() != null)
            {
                screen.AppendFormat("panel {0}: alpha {1:0.00}\n", obj.name, obj.GetComponent<UIPanel>().alpha);
            }
            if (obj.GetComponent<UILabel>() != null)
            {
                screen.AppendFormat("  {0}: {1}\n", obj.name, obj.GetComponent<UILabel>().text);
            }
        }
        GSPlayer player = GameObject.Find("Player").GetComponent<GSPlayer>();
        // A life icon is listed only while GameObject.Find can reach it, that is while it and all
        // its parents are active.
        string lives = string.Join(" ", new[] { "Life1", "Life2", "Life3" }.Where(name => GameObject.Find(name) != null));
        screen.AppendFormat("lives: [{0}]  timeScale: {1}  cursor: {2}  fog: {3}\n", lives, Time.timeScale, GameObject.Find("Cursor") != null ? "shown" : "hidden", RenderSettings.fogColor);
        // UseOculus uses the same default of 2 as GSPlayer.checkForOculus, so an unset preference
        // shows as 2.
        screen.AppendFormat("glow: player {0}, camera {1}  camera: {2}  UseOculus: {3}\n\n", player.m_glowObject.activeSelf, Glow11Camera.GlowEnabled, player.m_vrCameraRig.activeSelf ? "VR rig" : "normal", PlayerPrefs.GetInt("UseOculus", 2));
        return screen.ToString();
    }
}
