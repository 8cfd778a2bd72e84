/*
 * Marks the scene's level as completed: the score is added to saved money, completion goes to
 * PlayerPrefs, and the level is recorded once in UserData.LevelsCompleted.
 */
using UnityEngine;

[System.Serializable]
public class LevelData {
	public int IndexLevel;
	public bool Completed;
}

public class Level : MonoBehaviour {
	public int IndexLevel;
	[HideInInspector]
	public bool Completed;
	public static Level current;

	void Awake()
	{
		// The first Level to wake stays current; later ones do not replace it.
		if(current == null)
		{
			current = this;
		}
	}

	public void LevelCompleted()
	{
		Completed = true;
		Menu.money += PlayerData.Score;
		Menu.SaveMoney();

		LevelData _levelData = new LevelData();
		_levelData.IndexLevel = IndexLevel;
		_levelData.Completed = Completed;

		// For IndexLevel 3 the keys are "Level3IndexLevel" and "Level3Completed", the latter
		// holding "True".
		PlayerPrefs.SetInt("Level"+IndexLevel + "IndexLevel", IndexLevel);
		PlayerPrefs.SetString("Level"+IndexLevel + "Completed", Completed.ToString());

		if(!ExistThisLevelInList())
		{
			UserData.LevelsCompleted.Add(_levelData);
		}
	}

	private bool ExistThisLevelInList()
	{
		foreach(LevelData _lvlData in UserData.LevelsCompleted)
		{
			if(_lvlData.IndexLevel == IndexLevel)
			{
				return true;
			}
		}
		return false;
	}
}
