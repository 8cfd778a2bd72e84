using UnityEngine;

/// <summary>
/// Fades the renderer's material alpha in or out each frame. isVisible becomes true only once alpha
/// reaches 1 and false once alpha reaches 0 or the renderer was switched off during the fade-out.
/// </summary>
public class ECL_FadeManager : MonoBehaviour
{

    public bool isVisible = false;
    private Renderer thisRenderer = default(Renderer);
    public float fadingInSpeed;
    public float fadingOutSpeed;
    private bool inProgressFI = false;
    private bool inProgressFO = false;

    void Awake()
    {
        thisRenderer = GetComponent<Renderer>();
    }

    void Update()
    {
        // Both fades can be flagged at once. When they are, each frame adds the fade-in step and
        // subtracts the fade-out step.
        if (inProgressFI)
        {
            Appear();
        }

        if (inProgressFO)
        {
            Disappear();
        }

    }

    void Disappear()
    {
        // A renderer already switched off (SetInvisibleImmediately) ends the fade-out at once.
        if (thisRenderer.enabled)
        {
            Color c = thisRenderer.material.color;
            // At a speed of 5, going from alpha 1 to 0 takes 0.2 s.
            c.a -= Time.deltaTime * fadingOutSpeed;
            thisRenderer.material.color = c;

            if (c.a <= 0.0f)
            {
                thisRenderer.enabled = false;
                inProgressFO = false;
                isVisible = false;
            }
        }
        else
        {
            inProgressFO = false;
            isVisible = false;
        }
    }

    void Appear()
    {
        Color c = thisRenderer.material.color;
        // Alpha is not clamped and can go past 1. At a speed of 2, a full fade-in takes 0.5 s.
        c.a += Time.deltaTime * fadingInSpeed;
        thisRenderer.material.color = c;

        if (c.a >= 1.0f)
        {
            inProgressFI = false;
            isVisible = true;
        }
    }

    /// <summary>
    /// Enables the renderer before fading in, because Disappear disabled it at alpha 0.
    /// </summary>
    public void SetVisible()
    {
        if (isVisible)
        {
            return;
        }

        if (inProgressFI)
        {
            return;
        }

        thisRenderer.enabled = true;
        inProgressFI = true;
    }

    /// <summary>
    /// Does nothing until the fade-in has reached full alpha.
    /// </summary>
    public void SetInvisible()
    {
        if (!isVisible)
        {
            return;
        }

        if (inProgressFO)
        {
            return;
        }

        inProgressFO = true;
    }

    /// <summary>
    /// This changes only the renderer, not the alpha or isVisible.
    /// </summary>
    public void SetVisibleImmediately()
    {
        thisRenderer.enabled = true;
    }

    public void SetInvisibleImmediately()
    {
        thisRenderer.enabled = false;
    }

    public bool IsObjectVisible()
    {
        return isVisible;
    }

}
