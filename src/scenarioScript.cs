using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Types a message into its Text a character at a time, "@" as a line break. A debris message
/// offers the keep-or-leave choice at its end, as the skip button does.
/// </summary>
public class scenarioScript : publicAction {

    public Text text;
    public planetScript planet;
    public float charSeconds = 0.08f;
    private Coroutine typing;
    private string message = string.Empty;

    public void start(string txt, bool isDebris)
    {
        scenarioStop(false);
        message = txt.Replace("@", "\n");
        typing = StartCoroutine(typeText(isDebris));
    }

    private IEnumerator typeText(bool isDebris)
    {
        var wait = new WaitForSeconds(charSeconds);
        text.text = string.Empty;
        foreach (char c in message)
        {
            text.text += c;
            yield return wait;
        }
        typing = null;
        if (isDebris)
        {
            planet.scenarioSkip();
        }
    }

    /// <summary>
    /// Stops the typing; with true the whole text is shown.
    /// </summary>
    public void scenarioStop(bool showAll)
    {
        if (typing != null)
        {
            StopCoroutine(typing);
            typing = null;
        }
        if (showAll)
        {
            text.text = message;
        }
    }
}
