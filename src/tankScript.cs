using UnityEngine;
using System;

/// <summary>
/// The tank. While isWalk its legs step and it goes at speed × boost: the scenery (tagged Object,
/// the debris among it) scrolls left past it and leaves at x -12, or, while isBreak, the tank itself
/// moves right. It hands the stop at the debris and the break down on to the planet.
/// </summary>
public class tankScript : publicAction {

    public GameObject[] legsF = new GameObject[2];
    public GameObject[] legsB = new GameObject[2];
    public planetScript planet;
    public bool isWalk;
    public bool isDebris;
    public bool isBreak;
    public float boost = 1f;
    /// <summary>
    /// The planet sets 1 when the slow-down ends; 2 once the break was handed on.
    /// </summary>
    public int tankBreak;
    public float speed = 1f;
    private float stepPhase;

    /// <summary>
    /// Starts walking; a broken tank (replaced after an upload) walks again at full speed.
    /// </summary>
    public void walk(bool fromDebris)
    {
        if (tankBreak != 0)
        {
            tankBreak = 0;
            boost = 1f;
        }
        isWalk = true;
    }

    public void walkStop()
    {
        isWalk = false;
    }

    void Update()
    {
        if (isDebris)
        {
            isDebris = false;
            planet.debrisStop();
        }
        if (tankBreak == 1)
        {
            tankBreak = 2;
            breakDown();
        }
        if (!isWalk)
        {
            return;
        }

        float distance = speed * boost * Time.deltaTime;
        if (isBreak)
        {
            transform.localPosition += new Vector3(distance, 0);
        }
        else
        {
            foreach (GameObject obj in GameObject.FindGameObjectsWithTag("Object"))
            {
                obj.transform.localPosition -= new Vector3(distance, 0);
                // Scenery that has passed the left edge, as far as the debris enters on the right, leaves.
                if (obj.transform.localPosition.x < -12f)
                {
                    Destroy(obj);
                }
            }
        }

        // The front-left and back-right legs lift in turn with the other two.
        stepPhase += distance * 4f;
        float lift = 0.1f * (float)Math.Sin(stepPhase);
        legsF[0].transform.localPosition = new Vector2(0, Math.Max(0, lift));
        legsB[1].transform.localPosition = new Vector2(0, Math.Max(0, lift));
        legsF[1].transform.localPosition = new Vector2(0, Math.Max(0, -lift));
        legsB[0].transform.localPosition = new Vector2(0, Math.Max(0, -lift));
        legsF[0].transform.rotation = Quaternion.identity;
        legsF[1].transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Stops in the broken pose that the planet restores for a broken tank, fades the music and
    /// hands the break on.
    /// </summary>
    private void breakDown()
    {
        walkStop();
        rotateTo(legsF[0], 0, 0f);
        moveTo(legsF[0], -1.0f, 0f, 0f);
        moveTo(legsB[1], -0.6f, 0, 0);
        moveTo(legsF[1], 1.3f + random(0.1f), 0.3f + random(0.1f), 0f);
        rotateTo(legsF[1], 15f + random(2f), 0f);
        moveTo(legsB[0], 1.3f + random(0.1f), -0.1f, 0f);
        moveTo(gameObject, 0, transform.localPosition.y, 0);
        planet.bgmStop(3f);
        planet.tankBreakEvent();
        planet.theEnd();
    }
}
