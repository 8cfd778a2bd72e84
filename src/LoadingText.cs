using UnityEngine;
using UnityEngine.UI;

public class LoadingText : MonoBehaviour {
	public bool ProgressiveDots = true;
	public bool FadeInFadeOut;
	private Text loadingText;
	private float timer;
	private float fadeTimer;
	private int index = 1;
	private UIEffects uiEffects;

	void Awake()
	{
		uiEffects = GetComponent<UIEffects>();
		loadingText = GetComponent<Text>();
	}

	void Update()
	{
		if(ProgressiveDots)
		{
			timer += Time.deltaTime;
			// Each dot count shows for half a second, repeating every 1.5 s.
			if(timer >= 0 && timer < 0.5f)
			{
				loadingText.text = "Loading .";
			}

			if(timer >= 0.5f && timer < 1f)
			{
				loadingText.text = "Loading ..";
			}

			if(timer >= 1f && timer < 1.5f)
			{
				loadingText.text = "Loading ...";
			}

			if(timer >= 1.5f)
			{
				timer = 0;
			}
		}

		if(FadeInFadeOut)
		{
			// The fade keeps its own timer, so with both modes on the dots' reset at 1.5 s does
			// not stop it reaching 2.
			fadeTimer += Time.deltaTime;
			if(fadeTimer >= 1 && fadeTimer <= 2)
			{
				// DoFadeIn is called on every frame while fadeTimer is between 1 and 2.
				uiEffects.DoFadeIn();
			}

			if(fadeTimer >= 2)
			{
				uiEffects.DoFadeOut();
				fadeTimer = 0;
			}
		}
	}
}
