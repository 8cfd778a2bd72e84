/*
 * Draws a horizontal bar whose width is Value's share of ValueMax applied to the background's
 * width, and shows Value as text unless CustomText is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ValueBar : MonoBehaviour
{
    public RectTransform Bar;
    public RectTransform BarBG;
    public Text ValueText;

    public float Value = 50;
    public float ValueMax = 100;

    public string CustomText = string.Empty;

	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
        if(Bar != null && BarBG != null)
        {
            float x = 0;

            // Background 200 wide, Value 50, ValueMax 100 gives 100. Value is not clamped, so 150
            // of 100 gives 300.
            x = (BarBG.sizeDelta.x / ValueMax) * Value;

            Bar.sizeDelta = new Vector2(x, Bar.sizeDelta.y);
        }
        if(ValueText)
        {
            ValueText.text = Value.ToString();
            if(CustomText != string.Empty)
            {
                ValueText.text = CustomText;
            }
        }
    }
}
