/*
 * Shows a popup of one steal result: the target's avatar and the stolen amount, with a gold or
 * spins icon, both scaled in by an animation. The constructor finds the child controls by name and
 * adds a ScaleControlEffect to each panel. SetStealInfo fills in the data and positions and raises
 * isDataSet. Play only runs once that flag is set, and Reset clears everything, hides the root and
 * lowers the flag. The expected cycle is SetStealInfo, Play, then Reset before the next use.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

class PersonStealInfo
{
    const uint TEXT_COLOR_GOLD = 0xffdb08;

    GuiControl RootControl;

    GuiControl TextInfoPanel;
    GuiControl AvatarInfoRoot;

    Image Spins;
    Image Gold;

    TextMeshProUGUI StealText;

    ContentAligner ContentAligner;

    ScaleControlEffect TextScaler, AvatarScaler;

    AvatarFrame Avatar;

    /// <summary>
    /// Gates Play. It is set by SetStealInfo and cleared by Reset, so Play does nothing until data
    /// has been supplied since the last Reset.
    /// </summary>
    bool isDataSet = false;

    public PersonStealInfo(GuiControl root, FormManager formManager, LocalizationManager localizationManager)
    {
        // With a null root every field stays unset, and SetStealInfo only raises isDataSet.
        if (root == null)
        {
            return;
        }

        RootControl = root;

        AvatarInfoRoot = RootControl.Find("AvatarInfoRoot");

        if (AvatarInfoRoot != null)
        {
            // The scaler is added at runtime, so each PersonStealInfo built on the same object
            // adds its own component.
            AvatarScaler = AvatarInfoRoot.gameObject.AddComponent<ScaleControlEffect>();

            Avatar = new AvatarFrame(formManager, localizationManager);
            Avatar.SetItemFrame(AvatarInfoRoot.Transform);
        }

        TextInfoPanel = RootControl.Find("TextInfoPanel");

        if (TextInfoPanel != null)
        {
            TextScaler = TextInfoPanel.gameObject.AddComponent<ScaleControlEffect>();

            ContentAligner = TextInfoPanel.GetComponent<ContentAligner>();

            Spins = TextInfoPanel.FindComponent<Image>("Spins");
            Gold = TextInfoPanel.FindComponent<Image>("Gold");
            StealText = TextInfoPanel.FindComponent<TextMeshProUGUI>("StealText");

            if (StealText != null)
            {
                StealText.color = Utils.HexToColor(TEXT_COLOR_GOLD);
            }
        }
    }

    public void SetStealInfo(SectorType SlotId, Hashtable target, int value, Vector3 textPosition, Vector3 avatarPosition, 
        string cashKing)
    {
        if (Avatar != null)
        {
            Avatar.Data = new AvatarFrameData(target);
            Avatar.IsBottomNameText = true;
            // An exact string match of the target's login against cashKing. A null cashKing
            // matches only a null login.
            Avatar.IsCashKing = Avatar.Data.Login == cashKing;
            Avatar.Enable();
        }
        
        if (StealText != null)
        {
            StealText.text = Utils.GetFormattedPrice(value);
        }

        if (TextInfoPanel != null)
        {
            TextInfoPanel.RectTransform.localPosition = textPosition;
        }

        if (AvatarInfoRoot != null)
        {
            AvatarInfoRoot.RectTransform.localPosition = avatarPosition;
        }

        // Sector types other than these two leave both icons as they were. After Reset that means
        // both are hidden.
        switch (SlotId)
        {
            case SectorType.StealGold:
                {
                    if (Gold != null)
                    {
                        Gold.gameObject.SetActive(true);
                    }

                    if (Spins != null)
                    {
                        Spins.gameObject.SetActive(false);
                    }
                }
                break;
            case SectorType.StealSpin:
                {
                    if (Gold != null)
                    {
                        Gold.gameObject.SetActive(false);
                    }

                    if (Spins != null)
                    {
                        Spins.gameObject.SetActive(true);
                    }
                }
                break;
        }

        isDataSet = true;
    }

    public void Play()
    {
        Play(0f);
    }

    public void Play(float offset)
    {
        if (!isDataSet)
        {
            return;
        }
        // Each list pairs a target scale with a time, and offset sits in the first slot. With
        // offset 0 the avatar times are 0, 0.4, 0.1 and the text times are 1.0, 0.25, 0.075,
        // 0.075, so the text always starts one unit behind the avatar.
        List<Vector3> avatarVectors = new List<Vector3>() { Vector3.zero, Vector3.one * 0.8f, Vector3.one * 0.7f };
        List<float> avatarTimes = new List<float>() { offset, 0.4f, 0.1f };

        List<Vector3> textVectors = new List<Vector3>() { Vector3.zero, Vector3.one * 1.3f, Vector3.one * 0.9f, Vector3.one };
        List<float> textTimes = new List<float>() { offset + 1.0f, 0.25f, 0.075f, 0.075f };

        // Both panels are forced to zero scale first, so a new run starts from nothing even if an
        // earlier run ended at full size.
        AvatarScaler.transform.localScale = Vector3.zero;
        TextScaler.transform.localScale = Vector3.zero;

        AvatarScaler.Scale(avatarVectors, avatarTimes);
        TextScaler.Scale(textVectors, textTimes);

        // The root is shown only after both animations are queued, so it first appears at zero
        // scale.
        RootControl.gameObject.SetActive(true);
    }

    public void Reset()
    {
        if (Avatar != null)
        {
            Avatar.Disable();
        }

        if (StealText != null)
        {
            StealText.text = "";
        }

        if (TextInfoPanel != null)
        {
            TextInfoPanel.RectTransform.localPosition = Vector3.zero;
        }

        if (AvatarInfoRoot != null)
        {
            AvatarInfoRoot.RectTransform.localPosition = Vector3.zero;
        }

        if (Gold != null)
        {
            Gold.gameObject.SetActive(false);
        }

        if (Spins != null)
        {
            Spins.gameObject.SetActive(false);
        }

        if (TextScaler != null)
        {
            TextScaler.Reset();
        }

        if (AvatarScaler != null)
        {
            AvatarScaler.Reset();
        }

        // Hiding the root and lowering the flag means Play cannot replay stale data.
        RootControl.gameObject.SetActive(false);
        isDataSet = false;
    }
}
