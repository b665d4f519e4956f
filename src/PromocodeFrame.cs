/*
 * Lets the player type a promo code and send it to the server as a "promocode" command, then
 * handles the reply. InitFormControls registers the reply callback on the shared transport, and
 * Dispose removes it, so the two calls must be paired. On success, spin bonuses in the reply are
 * joined into a prize text that is passed to the tutorial flow. On failure the tutorial is moved
 * to its fail state. Both outcomes are reported to analytics.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
using TMPro;
using System.Collections;


class PromocodeFrame : GuiFrame
{
	private InputField inputNameField;
	private Button okButton;
    private TextMeshProUGUI titleText;
    private TextMeshProUGUI hintText;

    private ActiveSimaphore simaphore;

    public PromocodeFrame(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
	{
	}

	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override string PrefabName
	{
		get { return "PromocodeFrame"; }
	}

    protected override void InitFormControls()
    {
        base.InitFormControls();
		GuiControl child = RootControl.Find("InputNameField");
        if (child != null)
        {
            inputNameField = child.GetComponent<InputField>();
            inputNameField.onValueChanged.AddListener(onChangeText);
            // The helper component is added at runtime so pointer-enter events on the input field
            // reach OnSelect. Dispose unsubscribes from it.
            simaphore = child.gameObject.AddComponent<ActiveSimaphore>();
            simaphore.OnPointerEnterEvent += OnSelect;
        }

        child = RootControl.Find("Button");
        if (child != null)
        {
            okButton = child.GetComponent<Button>();
            okButton.onClick.AddListener(OkButtonClick);
        }

        ClientTransportManager.Instance.Transport.AddCallback("promocode", OnPromocodeResult);
    }

    private void OnSelect(object sender, System.EventArgs e)
    {
        if (formManager.isAdvTutorialActive && inputNameField != null)
        {
            // Acts only after a promo result has been shown in the advanced tutorial. Pointing at
            // the active field again hides the tutorial message.
            if(TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.PromocodeFail || TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.PromocodePrize)
            {
                if(inputNameField.IsActive())
                {
                    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.HideAttackSpinGoldMessage, false);
                }
            }
        }
    }

    public override void Dispose()
    {
        ClientTransportManager.Instance.Transport.RemoveCallback("promocode", OnPromocodeResult);
        if (simaphore != null)
        {
            simaphore.OnPointerEnterEvent -= OnSelect;
        }
    }

    void onChangeText(string val)
    {
        if(inputNameField.text.Length > 0)
        {
            // Assigning text raises onValueChanged again, which would re-enter this handler.
            // Listeners are removed for the assignment and restored afterwards. Typing "abc"
            // leaves "ABC".
            inputNameField.onValueChanged.RemoveAllListeners();
            inputNameField.text = inputNameField.text.ToUpper();
            inputNameField.onValueChanged.AddListener(onChangeText);
        }
    }

    private void OnPromocodeResult(Command cmd)
	{
        // Replies without JSON, or whose body is not a Hashtable, are ignored. No analytics event
        // is sent for them.
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var body = cmd.Body as Hashtable;
            if (body != null)
            {
                // A missing "result" key defaults to 0, so it is handled as success.
                var result = body.TryGet("result", 0);

                if (result == 0)
                {
                    // получаем бонусы
                    var bonusList = body.TryGet("bonus", new ArrayList());
                    // With an empty bonus list, success is still reported to analytics, but no
                    // prize text or tutorial state is set.
                    if (bonusList.Count > 0)
                    {
                        string startString = string.Empty;
                        for (int i = 0; i < bonusList.Count; i++)
                        {
                            var itemBonus = bonusList[i] as Hashtable;
                            var bonusType = (DailyBonusType)itemBonus.TryGet("bonusType", 0);
                            var itemsCount = itemBonus.TryGet("count", 0);
                            // Only Spin bonuses add text; other bonus types add nothing. Two Spin
                            // entries with counts 5 and 3 give "5 T 3 T ", where T is the
                            // "promo_spins" translation.
                            switch (bonusType)
                            {
                                case DailyBonusType.Spin:
                                    startString += itemsCount + " " + localizationManager.Translate("promo_spins") + " ";
                                    break;
                            }
                        }
                        startString = string.Format(startString, startString);
                        // The prize text is stored before the PromocodePrize tutorial state is
                        // raised.
                        formManager.SetCustomStriongParam(startString);
                        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PromocodePrize, false);
                        formManager.HideMessageBox();
                    }
                    MonoSingleton<AnalyticsManager>.instance.SendEventD2D("Promocode", new Hashtable { { "Result", "Success" } });
                }
                else
                {                    
                    formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.PromocodeFail, false);
                    MonoSingleton<AnalyticsManager>.instance.SendEventD2D("Promocode", new Hashtable { { "Result", "Fail" } });
                }
            }
        }
	}

    public override void Enable()
    {
        base.Enable();
        // The field is cleared on every showing. This requires that InitFormControls found the
        // input field.
        inputNameField.text = string.Empty;
        inputNameField.ActivateInputField();
        TouchScreenKeyboard.Open(inputNameField.text, TouchScreenKeyboardType.Default, false, false, false, true);
    }

    private void OkButtonClick()
    {
        if (inputNameField != null)
		{
            // The raw field text is sent. The server's answer arrives later through
            // OnPromocodeResult, not as a return value.
            ClientTransportManager.Instance.Transport.SendCommand("promocode", new object[] { inputNameField.text });
            formManager.PlaySound("tap");
            MonoSingleton<AnalyticsManager>.instance.SendEventD2D("Promocode", new Hashtable { { "Action", "Send" } });
        }
	}
}
