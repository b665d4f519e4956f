/*
 * Wraps a settings toggle button whose on/off state is stored entirely in the visibility of its
 * "Cross" image: the cross is shown when the option is off. A click flips the cross and raises
 * OnClick with the new state. OnValueChanged syncs the cross from a slider value instead.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

class SettingsFrameButton
{
    public delegate void Click(bool on);
    public event Click OnClick;

    private Button button;
    private Image cross;
	
	public SettingsFrameButton(GuiControl root)
	{
		// With a null root, both button and cross stay null, so IsOn reports true and the other
		// methods do nothing.
		if (root == null)
			return;

        button = root.GetComponent<Button>();
        if(button != null)
        {
            button.onClick.AddListener(() => 
            {
                SwitchVolume();
                if(OnClick != null)
                {
                    // Raised after SwitchVolume, so subscribers receive the state as it is after
                    // the toggle.
                    OnClick(IsOn);
                }
            });
        }

        GuiControl crossImage = root.Find("Cross");
        if(crossImage != null)
        {
            cross = crossImage.GetComponent<Image>();
        }
	}

    public bool IsOn
    {
        get
        {
            if(cross != null)
            {
                return !cross.enabled;
            }
            
            // Without a cross image there is no stored state, so the button always reads as on.
            return true;
        }
    }
    
    void SwitchVolume()
    {
        if(cross != null)
        {
            cross.enabled = !cross.enabled;
        }
    }

    public void OnValueChanged(float value)
    {
        if(cross != null)
        {
            // Values within 0.001 of zero count as muted and show the cross. For example, 0.0005
            // shows it and 0.2 hides it.
            cross.enabled = Math.Abs(value) < 0.001f;
        }
    }
}
