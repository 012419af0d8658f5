using UnityEngine;

/// <summary>
/// Shows the click effect at the pointer for a second on each press.
/// </summary>
public class ClickEffect : MonoBehaviour
{
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            GameObject effect = Instantiate(Resources.Load("ClickEffect") as GameObject);
            effect.transform.position = Input.mousePosition;
            Destroy(effect, 1);
        }
    }
}
