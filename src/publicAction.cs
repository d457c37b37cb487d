using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Base of the scene's scripts: tweens that return their Coroutine (duration 0 sets the end value
/// at once), randomness, and the phone's permissions and notifications.
/// </summary>
public class publicAction : MonoBehaviour {

    /// <summary>
    /// Runs apply with the progress 0..1 over duration, shaped by curve, and 1 at the end.
    /// </summary>
    private IEnumerator tween(float duration, AnimationCurve curve, Action<float> apply)
    {
        float startTime = Time.time;
        while (Time.time - startTime < duration)
        {
            float t = (Time.time - startTime) / duration;
            apply(curve == null ? t : curve.Evaluate(t));
            yield return 0;
        }
        apply(1f);
    }

    // The bool of fade, fadeSprite and moveTo is kept for the callers, which all pass false.
    public Coroutine fade(GameObject obj, float from, float to, float duration, bool b = false, AnimationCurve curve = null)
    {
        CanvasGroup group = obj.GetComponent<CanvasGroup>();
        return StartCoroutine(tween(duration, curve, v => group.alpha = from + (to - from) * v));
    }

    public Coroutine fadeSprite(GameObject obj, float from, float to, float duration, bool b = false, AnimationCurve curve = null)
    {
        SpriteRenderer sprite = obj.GetComponent<SpriteRenderer>();
        return StartCoroutine(tween(duration, curve, v =>
        {
            Color color = sprite.color;
            color.a = from + (to - from) * v;
            sprite.color = color;
        }));
    }

    /// <summary>
    /// Moves to local x, y (z 0).
    /// </summary>
    public Coroutine moveTo(GameObject obj, float x, float y, float duration, bool b = false, AnimationCurve curve = null)
    {
        Vector3 start = obj.transform.localPosition;
        return StartCoroutine(tween(duration, curve, v => obj.transform.localPosition = new Vector2(start.x + (x - start.x) * v, start.y + (y - start.y) * v)));
    }

    /// <summary>
    /// Moves to local x, y keeping z, as the camera needs.
    /// </summary>
    public Coroutine moveTo3(GameObject obj, float x, float y, float duration, bool b = false, AnimationCurve curve = null)
    {
        Vector3 start = obj.transform.localPosition;
        return StartCoroutine(tween(duration, curve, v => obj.transform.localPosition = new Vector3(start.x + (x - start.x) * v, start.y + (y - start.y) * v, start.z)));
    }

    public Coroutine rotateTo(GameObject obj, float angle, float duration, AnimationCurve curve = null)
    {
        float start = obj.transform.rotation.eulerAngles.z;
        return StartCoroutine(tween(duration, curve, v => obj.transform.rotation = Quaternion.Euler(0, 0, start + (angle - start) * v)));
    }

    public Coroutine scaleTo(GameObject obj, float x, float y, float duration, AnimationCurve curve = null)
    {
        Vector3 start = obj.transform.localScale;
        return StartCoroutine(tween(duration, curve, v => obj.transform.localScale = new Vector3(start.x + (x - start.x) * v, start.y + (y - start.y) * v, start.z)));
    }

    /// <summary>
    /// Fades the volume. A fade to 0 stops the source and gives it back its volume; with a clip
    /// it then plays that clip and fades it back in.
    /// </summary>
    public Coroutine fadeAudio(AudioSource source, float from, float to, float duration, AudioClip clip = null)
    {
        return StartCoroutine(fadeAudioCoroutine(source, from, to, duration, clip));
    }

    private IEnumerator fadeAudioCoroutine(AudioSource source, float from, float to, float duration, AudioClip clip)
    {
        // The steps run inside this coroutine, so stopping it stops the fade.
        IEnumerator fadeOut = tween(duration, null, v => source.volume = from + (to - from) * v);
        while (fadeOut.MoveNext())
        {
            yield return fadeOut.Current;
        }
        if (to == 0)
        {
            source.Stop();
            source.volume = from;
            if (clip != null)
            {
                source.clip = clip;
                source.Play();
                IEnumerator fadeIn = tween(duration, null, v => source.volume = from * v);
                while (fadeIn.MoveNext())
                {
                    yield return fadeIn.Current;
                }
            }
        }
    }

    /// <summary>
    /// A float in [0, max).
    /// </summary>
    public float random(float max)
    {
        return UnityEngine.Random.Range(0f, max);
    }

    public bool hasPermission(AndroidPermission permission)
    {
        return UniAndroidPermission.isPermitted(permission);
    }

    public bool hasShouldShowRequestPermission(AndroidPermission permission)
    {
        return UniAndroidPermission.shouldShowRequest(permission);
    }

    public void goToSettings()
    {
        UniAndroidPermission.openSettings();
    }

    public void push(string text, int seconds, int id, string title, string message)
    {
        LocalNotification.schedule(text, seconds, id, title, message);
    }

    public void cancelPush()
    {
        LocalNotification.cancelAll();
    }
}
