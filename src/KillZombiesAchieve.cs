/*
 * Shows progress and reward for a kill-count achievement and pays it once claimed. Awake reads the
 * kill total from PlayerPrefs, the grenade counter when WithGrenade is set, fills the text and
 * slider and derives completion; CheckState maps the completed and claimed flags onto the claim
 * button and completed marker. ClaimReward stores a claimed key for this ID, adds Reward to
 * Menu.money and saves it.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillZombiesAchieve : MonoBehaviour
{
    public int ID, Reward = 1000, ZombiesToKill = 100;

    public Text RewardAmount;

    public GameObject Completed;
    public Button NotCompleted;

    public Slider ProgressSlider;

    public Text ProgressTxt;

    public bool WithGrenade;

    private int zombiesKilled;

    private bool isCompleted, isReclamed;

    void Awake()
    {
        if (WithGrenade)
            zombiesKilled = PlayerPrefs.GetInt("ZombiesKilledWithGrenade");
        else
            zombiesKilled = PlayerPrefs.GetInt("ZombiesKilled");
        // Only the key's presence counts, so IDs must differ across every achievement using this
        // IsReclamed prefix, PlayDaysAchieve included.
        isReclamed = PlayerPrefs.HasKey("IsReclamed" + ID.ToString());
        ProgressTxt.text = zombiesKilled.ToString() + " / " + ZombiesToKill.ToString();
        RewardAmount.text = Reward.ToString();
        ProgressSlider.maxValue = ZombiesToKill;
        ProgressSlider.value = zombiesKilled;
        // With ZombiesToKill 100, a stored total of 100 or more completes it; 99 does not.
        if (zombiesKilled >= ZombiesToKill)
            isCompleted = true;
        CheckState();
    }

    private void CheckState()
    {
        // Completed but unclaimed makes the button clickable; completed and claimed hides it and
        // shows the marker.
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
}
