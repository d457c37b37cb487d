// Stand-in for the reward video ad plug-in (an ad service, not rebuilt): always ready; a play
// reports "success" and then "close" to the object the scene gives it.
using UnityEngine;

public class AdfurikunMovieRewardUtility : MonoBehaviour
{
    /// <summary>The object whose rewardCallBack hears how the video went.</summary>
    public GameObject callbackObject;

    public bool isPreparedMovieReward() => true;

    public void playMovieReward()
    {
        System.Console.WriteLine("ad: reward video played");
        callbackObject.SendMessage("rewardCallBack", "success");
        callbackObject.SendMessage("rewardCallBack", "close");
    }
}
