/*
 * Posts the current level number as the score to the Graph API path /me/scores; when the callback
 * runs, it logs that level with the raw answer or the error.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace GS
{
    public class FBManager : MonoBehaviour
    {
        public void PostScore()
        {
            int level = GameSetting.Num_Levels;
            var scoreData = new Dictionary<string, string>();
            scoreData["score"] = level.ToString();
            FB.API("/me/scores", HttpMethod.POST, result =>
            {
                Debug.Log("PostScore " + level + ": " + (string.IsNullOrEmpty(result.Error) ? result.RawResult : result.Error));
            }, scoreData);
        }
    }
}
