using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// The upload keyboard. The draft is kept under IS_WRITING as it changes; "@" is a line break;
/// the send key hands the draft to the planet.
/// </summary>
public class keybordScript : publicAction {

    public Text text;
    public planetScript planet;
    private string draft = string.Empty;

    public void start()
    {
        draft = PlayerPrefs.GetString("IS_WRITING", string.Empty);
        text.text = draft.Replace("@", "\n");
    }

    public void keyButtonDown(string character)
    {
        draft += character;
        write();
    }

    public void newLineButtonDown()
    {
        keyButtonDown("@");
    }

    public void deleteButtonDown()
    {
        if (draft.Length > 0)
        {
            draft = draft.Substring(0, draft.Length - 1);
            write();
        }
    }

    public void sendButtonDown()
    {
        planet.send(draft);
    }

    /// <summary>
    /// The answer to a send with nothing in it: the draft shakes and the keyboard stays open.
    /// </summary>
    public void sendEvent()
    {
        StartCoroutine(shake());
    }

    private IEnumerator shake()
    {
        Vector3 home = text.transform.localPosition;
        yield return moveTo(text.gameObject, home.x + 20, home.y, 0.05f);
        yield return moveTo(text.gameObject, home.x - 20, home.y, 0.1f);
        yield return moveTo(text.gameObject, home.x, home.y, 0.05f);
    }

    private void write()
    {
        PlayerPrefs.SetString("IS_WRITING", draft);
        PlayerPrefs.Save();
        text.text = draft.Replace("@", "\n");
    }
}
