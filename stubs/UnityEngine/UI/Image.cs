// Stand-in for Unity UI's Image: a component that holds its sprite. Nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public bool preserveAspect;
    }
}
