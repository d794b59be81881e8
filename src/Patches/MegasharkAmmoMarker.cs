using UnityEngine;

namespace TerrariaCards.Patches
{
    /// <summary>
    /// Empty component that marks a gun's ammo object as boosted by Megashark.
    /// </summary>
    public class MegasharkAmmoMarker : MonoBehaviour
    {
    }
}
