/*
 * Tracks the time since a start date kept in PlayerPrefs and offers a reward once DaysToPlay days
 * have passed. Awake loads or creates that date, derives whole days elapsed, fills the text and
 * slider and sets completion; CheckState and ClaimReward behave as in KillZombiesAchieve and share
 * its IsReclamed key prefix. Start writes the slider value again after Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayDaysAchieve : MonoBehaviour
{
    public int ID, Reward = 1000, DaysToPlay = 7;

    public Text RewardAmount;

    public GameObject Completed;
    public Button NotCompleted;

    public Slider ProgressSlider;

    public Text ProgressTxt;

    private int daysPlayed;
 
    private bool isCompleted, isReclamed;
    private DateTime startDate, today;

    void Awake()
    {
        SetStartDate();
        // The cast truncates: 6.9 days counts as 6, so with DaysToPlay 7 completion needs seven
        // full days of elapsed time, whether or not the game was opened in between.
        daysPlayed = (int)DateTime.Now.Subtract(startDate).TotalDays;
        isReclamed = PlayerPrefs.HasKey("IsReclamed" + ID.ToString());
        ProgressTxt.text = daysPlayed.ToString() + " / " + DaysToPlay.ToString();
        RewardAmount.text = Reward.ToString();
        ProgressSlider.maxValue = DaysToPlay;
        ProgressSlider.value = daysPlayed;
        if (daysPlayed >= DaysToPlay)
            isCompleted = true;
        CheckState();
    }

    private void CheckState()
    {
        if (isCompleted && !isReclamed)
        {
            NotCompleted.interactable = true;
        }
        if (isCompleted && isReclamed)
        {
            NotCompleted.gameObject.SetActive(false);
            Completed.SetActive(true);
        }
        if (!isCompleted)
        {
            NotCompleted.interactable = false;
        }
    }

    public void ClaimReward()
    {
        PlayerPrefs.SetString("IsReclamed" + ID.ToString(), "true");
        Menu.money += Reward;
        Menu.SaveMoney();
        isReclamed = true;
        CheckState();
    }
    void SetStartDate()
    {
        if(PlayerPrefs.HasKey("DateInitialized"))
        {
            // The date is written with DateTime.ToString and parsed with Convert.ToDateTime, both
            // under the current culture, so the stored text must parse in the culture that reads
            // it.
            startDate = Convert.ToDateTime(PlayerPrefs.GetString("DateInitialized"));
        }
        else
        {
            startDate = DateTime.Now;
            // Whichever achievement first runs this fixes the date for every later run and every
            // instance.
            PlayerPrefs.SetString("DateInitialized", startDate.ToString());
        }
    }

    void Start()
    {
        ProgressSlider.value = daysPlayed;
    }

    /// <summary>
    /// Rounds rather than truncates: 6.6 days gives "7", where Awake would count 6.
    /// </summary>
    string GetDaysPassed()
    {
        today = DateTime.Now;
        return today.Subtract(startDate).TotalDays.ToString("0");
    }
}
