// Stand-in for NGUI, outside code that no registry serves: plain components that hold what NGUI
// would draw. Nothing is drawn.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public float alpha = 1f;
    public UIDrawCall.Clipping clipping;
    public Vector4 baseClipRegion;
}

public class UILabel : MonoBehaviour
{
    public string text = string.Empty;
}

public class UITexture : MonoBehaviour
{
    public Texture mainTexture;
}

public class UIDrawCall
{
    public enum Clipping
    {
        None,
        ConstrainButDontClip,
    }
}
