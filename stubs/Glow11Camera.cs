// Stand-in for the Glow 11 camera glow effect, a renderer that is not rebuilt here: only the static
// switch that the effect reads each frame.
public class Glow11Camera
{
    public static bool GlowEnabled = true;
}
