using UnityEngine;

/// <summary>
/// Keeps the last location fix for Lua.
/// </summary>
public class GameGps : MonoBehaviour
{
    public float latitude;
    public float longitude;

    void Start()
    {
        Input.location.Start();
    }

    void Update()
    {
        if (Input.location.status == LocationServiceStatus.Running)
        {
            latitude = Input.location.lastData.latitude;
            longitude = Input.location.lastData.longitude;
        }
    }
}
