using UnityEngine;
using UnityEngine.UI;

public class LoadingText : MonoBehaviour {
	public bool ProgressiveDots = true;
	public bool FadeInFadeOut;
	private Text loadingText;
	private float timer;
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
			// When both modes are on, timer advances twice per frame and the cycles run at double
			// speed.
			timer += Time.deltaTime;
			if(timer >= 1 && timer <= 2)
			{
				// DoFadeIn is called on every frame while timer is between 1 and 2.
				uiEffects.DoFadeIn();
			}

			if(timer >= 2)
			{
				uiEffects.DoFadeOut();
				timer = 0;
			}
		}
	}
}
