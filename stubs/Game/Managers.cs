// Stand-in for the host game's GameManager, TimeHandler and MainCam: plain fields. Each sets its
// static instance when it is added; TimeHandler.deltaTime follows the engine stand-in's frame.
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public bool battleOngoing;

    private void Awake() => instance = this;
}

public class TimeHandler : MonoBehaviour
{
    public static float deltaTime => Time.deltaTime;
}

public class MainCam : MonoBehaviour
{
    public static MainCam instance;
    public Camera cam;

    private void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
    }
}
