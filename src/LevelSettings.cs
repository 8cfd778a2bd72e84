/*
 * Drives one level-select button: its lock and completion state, its sprite, the start and
 * purchase popups, and the async load of the map scene. With UnlockProgresivelly on, lock state
 * comes from UserData.LevelsBlocked, and a level opens once the level one index below is in
 * UserData.LevelsCompleted. With it off, lock state is a "true"/"false" PlayerPrefs string keyed
 * by the GameObject name and changes by buying with Menu.money. Update re-checks these lists each
 * frame and refreshes the image on change.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class LevelSettings : MonoBehaviour {
	public int Price = 5000;
	public bool ShowConfirmStartPopUp;
	public Text MessageTxt;
	public Text LevelPopUpMessage;
	public Button ConfirmPopUpYesBt;
	public Button ConfirmPopUpNoBt;
	public Button ConfirmStartLevelPopUpYesBt;
	public Button ConfirmStartLevelPopUpNoBt;
	public Button MessagePopUpOkBt;
	public string MapName = "Road";
	public bool UnlockProgresivelly = true;
	public UIEffects MessagePopUp;
	public UIEffects ConfirmPurchasePopUp;
	public UIEffects LoadingScreen;
	public UIEffects StartLevelStagePopUp;
	public Slider LoadingSlider;
	public Text LoadingAmountText;
	public Sprite StageDefault;
	public Sprite StageCompleted;
	public Sprite StageBlocked;
	public bool Blocked;
	public bool Completed;
	[HideInInspector]
	public Image image;
	[HideInInspector]
	public Button button;
	[HideInInspector]
	public int Index;
	public Text PriceTxt;
	private Text levelIndex;
	private bool completed;
	private bool loadScene;
	private LevelData thisInBlockeds;
	private AsyncOperation async;

	void Awake()
	{
		image = GetComponent<Image>();
		button = GetComponent<Button>();
		levelIndex = GetComponentInChildren<Text>();
		// Index comes from the child Text when it is all digits, so a label "12" gives 12;
		// otherwise it stays 0.
		if(levelIndex && levelIndex.text.All(char.IsDigit))
		{
			Index = int.Parse(levelIndex.text);
		}
	}

	void Start()
	{
		if(UnlockProgresivelly)
		{
			if(Blocked)
			{
				// A level ticked Blocked in the inspector is added to LevelsBlocked only if no
				// entry with its index is there yet.
				if(!IsBlocked())
				{
					PlayerPrefs.SetString(MapName + "Blocked", Blocked.ToString());
					thisInBlockeds = new LevelData();
					thisInBlockeds.Completed = Completed;
					thisInBlockeds.IndexLevel = Index;
					UserData.LevelsBlocked.Add(thisInBlockeds);
				}
			}
			Completed = IsLevelCompleted();

		}else
		{
			// A saved key wins over the inspector value; on first run the inspector value is saved
			// instead.
			if(PlayerPrefs.HasKey(gameObject.name))
			{
				if(PlayerPrefs.GetString(gameObject.name) == "true")
				{
					Blocked = false;
				}else{
					Blocked = true;
				}
			}else
			{
				if(!Blocked)
				{
					PlayerPrefs.SetString(gameObject.name, "true");
				}else
				{
					PlayerPrefs.SetString(gameObject.name, "false");
				}
			}
			UpdateImage();
		}
	
	}

	void Update()
	{
		if(UnlockProgresivelly)
		{
			// In progressive mode Blocked mirrors LevelsBlocked each frame, so the unlock below
			// must also remove the entry.
			Blocked = IsBlocked();
		}

		if(Blocked)
		{
			if(UnlockProgresivelly)
			{
				// Level 4, for example, unlocks once an entry with index 3 is completed.
				if(PreviousLevelCompleted())
				{
					UserData.LevelsBlocked.Remove(thisInBlockeds);
					PlayerPrefs.DeleteKey(MapName + "Blocked");
					Blocked = false;
					UpdateImage();
				}
			}			
		}else{
			button.interactable = true;
		}

		if(!Completed)
		{
			if(IsLevelCompleted())
			{
				Completed = IsLevelCompleted();
				UpdateImage();
			}
		}


		if(loadScene)
		{
			// Progress runs from 0 to 1, so 0.5 shows "LOADING 50%".
			LoadingSlider.value = async.progress;
			LoadingAmountText.text = "LOADING " + Mathf.Abs(async.progress * 100).ToString() + "%";
		}
	}

	public void ClickLevel()
	{
		// The popup buttons are shared by all level buttons, so old listeners are cleared first or
		// a click would also act for levels clicked before.
		ConfirmPopUpYesBt.onClick.RemoveAllListeners();
		ConfirmPopUpNoBt.onClick.RemoveAllListeners();
		ConfirmStartLevelPopUpYesBt.onClick.RemoveAllListeners();
		ConfirmStartLevelPopUpNoBt.onClick.RemoveAllListeners();
		PriceTxt.text = Price.ToString();

		// Both popups go to ConfirmLevel, which tells starting from buying by Blocked.
		ConfirmPopUpYesBt.onClick.AddListener(()=>ConfirmLevel(true));
		ConfirmPopUpNoBt.onClick.AddListener(()=>ConfirmLevel(false));
		ConfirmStartLevelPopUpYesBt.onClick.AddListener(()=>ConfirmLevel(true));
		ConfirmStartLevelPopUpNoBt.onClick.AddListener(()=>ConfirmLevel(false));

		LevelPopUpMessage.text = "Level " + Index.ToString();
		if(!Blocked)
		{
			if(StartLevelStagePopUp)
			{
				if(ShowConfirmStartPopUp)
				{
					StartLevelStagePopUp.DoFadeIn();
				}else{
					StartLevel();
				}
			}
		}

		if(Blocked)
		{
			if(!UnlockProgresivelly)
			{
				ConfirmPurchasePopUp.DoFadeIn();
			}
		}
	}

	public void ConfirmLevel(bool _value)
	{
		if(!Blocked)
		{
			if(_value)
			{
				StartLevelStagePopUp.DoFadeOut();
				StartLevel();
			}else{
				StartLevelStagePopUp.DoFadeOut();
			}
		}else
		{
			if(!UnlockProgresivelly)
			{
				if(_value)
				{
					ConfirmPurchasePopUp.DoFadeOut();
					// With 7000 money and Price 5000 the level is bought and 2000 is left; the
					// "true" key keeps it unlocked on the next Start.
					if(Menu.money >= Price)
					{
						Menu.money -= Price;
						if(UnlockProgresivelly)
						{
							UserData.LevelsBlocked.Remove(thisInBlockeds);
							PlayerPrefs.DeleteKey(MapName + "Blocked");
						}
						Blocked = false;
						UpdateImage();
						UserData.Items.Add(GetComponent<Item>());
						Menu.SaveMoney();
						PlayerPrefs.SetString(gameObject.name, "true");
					}else
					{
						MessagePopUpOkBt.onClick.RemoveAllListeners();
						MessagePopUpOkBt.onClick.AddListener(()=>FadeOutMessagePopUp());
						MessageTxt.text = "NOT ENOUGH MONEY";
						MessagePopUp.DoFadeIn();
					}
				}else
				{
					ConfirmPurchasePopUp.DoFadeOut();
				}
			}
		}
	}

	public void FadeOutMessagePopUp()
	{
		MessagePopUp.DoFadeOut();
	}

	public void StartLevel()
	{
		Menu.current.MenuCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
		PlayerPrefs.SetFloat("MusicVolume", GameData.MusicVolume);
		PlayerPrefs.SetFloat("SoundEffecsVolume", GameData.SoundEffectVolume);

		// Selected item names are recorded first; the objects are then detached and kept across
		// the scene load, except character items.
		foreach (Item _item in UserData.SelectedItems)
		{
			if(_item != null)
			{
				GameData.SelectedItems.Add(_item.name);
			}
		}

		foreach (Item _item in UserData.SelectedItems)
		{
			if(_item != null)
			{
				_item.GetComponent<ItemShop>().enabled = false;
				_item.gameObject.SetActive(true);
				_item.transform.parent = null;
				_item.transform.position = Vector3.zero;
				if(_item.Type != Item.Types.Character)
				{
					DontDestroyOnLoad(_item);
				}
				if(_item.ShootBase)
				{
					DontDestroyOnLoad(_item.ShootBase);
				}
			}
		}
		LoadingScreen.DoFadeIn();
		Menu.current.FadeOutLevelsPanel(1000);
		// StartCoroutine runs LoadNewScene up to its first yield at once, so async is set before
		// Update reads it.
		loadScene = true;
		StartCoroutine(LoadNewScene(MapName));
	}

	IEnumerator LoadNewScene(string scene)
	{
		async = SceneManager.LoadSceneAsync(scene);
		yield return async;
	}

	bool IsLevelCompleted()
	{
		foreach(LevelData _lvlData in UserData.LevelsCompleted)
		{
			if(_lvlData.IndexLevel == Index)
			{
				return true;
			}
		}
		return false;
	}

	bool PreviousLevelCompleted()
	{
		foreach(LevelData _lvlData in UserData.LevelsCompleted)
		{
			if(_lvlData.IndexLevel == Index - 1)
			{
				return true;
			}
		}
		return false;
	}

	public void UpdateImage()
	{
		// A blocked stage hides its number text.
		if(Blocked)
		{
			image.sprite = StageBlocked;
			levelIndex.enabled = false;
		}else{
			if(Completed)
			{
				image.sprite = StageCompleted;
			}else{
				image.sprite = StageDefault;
			}
			levelIndex.enabled = true;
		}
	}

	bool IsBlocked()
	{
		foreach(LevelData _lvlData in UserData.LevelsBlocked)
		{
			if(_lvlData.IndexLevel == Index)
			{
				return true;
			}
		}
		return false;
	}
}
