using System.Collections;
using UnityEngine;

public class FogSettings : MonoBehaviour
{
    /// <summary>
    /// Tweens the fog to `color` over `time` seconds of real time, as the game may be paused.
    /// </summary>
    public static void TweenBlackoutIn(Color color, float time)
    {
        FogSettings.s_instance.tweenFog(color, time);
    }

    /// <summary>
    /// Tweens the fog back to the level's own colour. A time of 0 sets it at once.
    /// </summary>
    public static void TweenBlackoutOut(float time)
    {
        FogSettings.s_instance.tweenFog(FogSettings.s_instance.m_levelFogColor, time);
    }

    private void tweenFog(Color target, float time)
    {
        base.StopAllCoroutines();
        base.StartCoroutine(this.tween(RenderSettings.fogColor, target, time));
    }

    protected IEnumerator tween(Color from, Color to, float time)
    {
        float startTime = Time.realtimeSinceStartup;
        float progress = 0f;
        while (progress < 1f)
        {
            progress = (time > 0f) ? Mathf.Min(1f, (Time.realtimeSinceStartup - startTime) / time) : 1f;
            RenderSettings.fogColor = Color.Lerp(from, to, progress);
            yield return 0;
        }
    }

    private void Start()
    {
        FogSettings.s_instance = this;
        this.m_levelFogColor = RenderSettings.fogColor;
    }

    private static FogSettings s_instance;
    private Color m_levelFogColor;
}
