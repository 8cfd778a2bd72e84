/*
 * Fades a CanvasGroup in or out every frame once DoFadeIn or DoFadeOut has been called. Raycast
 * blocking turns off at alpha 0 and on at alpha 1.
 */
using UnityEngine;

public class UIEffects : MonoBehaviour
{
    CanvasGroup canvasGroup;
    bool FadeIn;
    bool FadeOut;
    /// <summary>
    /// A per-second rate when MultiplyByDeltaTime is set, so FadeSpeed 2 fades fully in 0.5
    /// seconds; otherwise the full amount is added each frame.
    /// </summary>
    public float FadeSpeed = 2.0f;
    public bool MultiplyByDeltaTime = true;
	// Use this for initialization
	void Start ()
    {
        canvasGroup = GetComponent<CanvasGroup>();

    }
	
	// Update is called once per frame
	void Update ()
    {
        if (FadeIn)
        {
            if (MultiplyByDeltaTime)
            {
                canvasGroup.alpha += Time.deltaTime * FadeSpeed;
            }
            else
            {
                canvasGroup.alpha += FadeSpeed;
            }
        }
        if (FadeOut)
        {
            if (MultiplyByDeltaTime)
            {
                canvasGroup.alpha -= Time.deltaTime * FadeSpeed;
            }
            else
            {
                canvasGroup.alpha -= FadeSpeed;
            }
        }
        // Only exact 0 or 1 change the setting; in between, blocksRaycasts keeps its last value.
        if (canvasGroup.alpha == 0f)
        {
            canvasGroup.blocksRaycasts = false;
        }
        else if(canvasGroup.alpha == 1f)
        {
            canvasGroup.blocksRaycasts = true;
        }

    }

    public void DoFadeIn()
    {
        FadeIn = true;
        FadeOut = false;
    }

    public void DoFadeOut()
    {
        FadeOut = true;
        FadeIn = false;
    }
}
