/*
 * Empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

namespace TerrariaCards.Weapons
{
    public class LastPrismMarker : MonoBehaviour
    {
    }
}
