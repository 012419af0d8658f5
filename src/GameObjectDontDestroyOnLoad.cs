/*
 * Keeps whatever GameObject carries this component alive across scene loads.
 */
using UnityEngine;

public class GameObjectDontDestroyOnLoad : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
