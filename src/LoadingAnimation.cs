/*
 * Animation grows this object to 1.2 scale over half a second, overshooting slightly.
 */
using UnityEngine;

public class LoadingAnimation : MonoBehaviour
{
    public void Animation()
    {
        LeanTween.scale(gameObject, new Vector3(1.2f, 1.2f, 1), 0.5f).setEase(LeanTweenType.easeOutBack);
        Debug.Log("Loading...");
    }
}
