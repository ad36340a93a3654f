using UnityEngine;

public class GSPlayer : MonoBehaviour
{
    /// <summary>
    /// Frees the mouse while the game is paused and locks it while playing.
    /// </summary>
    public void onPause(bool paused)
    {
        Screen.lockCursor = !paused;
    }

    public void EnableGlow(bool enable)
    {
        this.m_glowObject.SetActive(enable);
    }

    /// <summary>
    /// Mapping of the stored "UseOculus" value: 0 is VR on, 1 is VR off, 2 (the default) is VR only
    /// when a headset is present. VR uses the camera rig, otherwise the normal camera.
    /// </summary>
    public void checkForOculus()
    {
        int useOculus = PlayerPrefs.GetInt("UseOculus", 2);
        bool useVr = useOculus == 0 || (useOculus == 2 && VRDevice.isPresent);
        this.m_vrCameraRig.SetActive(useVr);
        this.m_normalCamera.SetActive(!useVr);
    }

    public void restartLevel()
    {
        Application.LoadLevel(Application.loadedLevel);
    }

    public GameObject m_glowObject;
    public GameObject m_vrCameraRig;
    public GameObject m_normalCamera;
}
