using UnityEngine;

/// <summary>
/// A smog sprite: while isMove is set it drifts sideways.
/// </summary>
public class fogScript : MonoBehaviour {

    public bool isMove;
    public float speed = 0.2f;

    void Update()
    {
        if (isMove)
        {
            transform.localPosition += new Vector3(speed * Time.deltaTime, 0);
        }
    }
}
