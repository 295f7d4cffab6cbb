/*
 * One global flag, false until other code sets it.
 */
using UnityEngine;

public class TutorialUpgrade : MonoBehaviour
{
    public static bool isTutorial;
}
