// Stand-in for the UnityEngine.Rendering namespace, which the mod imports; it holds one plain enum.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
