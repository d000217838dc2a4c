/*
 * Paints an Image with one of two colors, depending on whether this GameObject's Toggle is on,
 * each time UpdateBackColor is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleButtonBackColor : MonoBehaviour
{
    public Image background;
    
    private Toggle toggle;
    
    public Color unselectedColor = Color.white;
    public Color selectedColor = Color.white;
    
    private void Start()
    {
        toggle = GetComponent<Toggle>();
    }

    /// <summary>
    /// Start must have run first, because that is where toggle is fetched.
    /// </summary>
    public void UpdateBackColor()
    {
        if (toggle.isOn)
        {
            background.color = selectedColor;
        }
        else
        {
            background.color = unselectedColor;
        }
    }
}
