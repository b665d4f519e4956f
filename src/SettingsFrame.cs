/*
 * Builds the lobby settings screen: sound and music sliders with mute icons, two notification
 * switchers, social-network login and disconnect, and community, support and promo-code buttons.
 * InitFormControls finds each control under RootControl and attaches its listener, skipping any
 * control that is absent. Enable runs Refresh with doNotifyServer off, so loading values from
 * config.Settings into the controls does not send notification commands to the server; Disable
 * saves config.Settings. The login and promo-code buttons only set a flag and close the message
 * box, and HideReady acts on that flag once the frame has hidden. SoundValue and MusicValue keep
 * the last non-zero level, so a mute icon can restore it.
 */
using System;
using System.Collections;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Создание экрана настроек
/// </summary>
class SettingsFrame : GuiFrame
{
	/// <summary>
	/// Shown while the player is not logged in to the social network; LikePanel is shown once
	/// logged in. Refresh and onLoginSuccess switch the two panels.
	/// </summary>
	private GuiControl ConnectPanel;
	private GuiControl LikePanel;

	private Image SpinIcon;

	private Button LikeButton;
	private Button LoginButton;
	private Button communityButton;
	private Button SupportButton;
	private Button PromocodeButton;

	private Button DisconnectButton;

	private Slider SoundSlider;
	private Slider MusicSlider;

	private Slider AttackStealSwitcher;
	private Slider GeneralSwitcher;

	private SettingsFrameButton SoundIcon;
	private SettingsFrameButton MusicIcon;
	private ScaleControlEffect supportScaleEffect;

	//Reference для отображения версии клиента
	private TextMeshProUGUI verText;

	/// <summary>
	/// Deferred action set by PromocodeButtonClick and read and cleared in HideReady; connectFB
	/// works the same way for OnLoginButtonClick.
	/// </summary>
	private bool needShowPomocode = false;

    /// <summary>
    /// Last non-zero sound level. Unmuting through SoundIcon puts the slider back to this value. It
    /// starts at 1, so unmuting with no stored level gives full volume.
    /// </summary>
    private float SoundValue = 1;
	private float MusicValue = 1;

    private bool playSoundOneTime = true;

    /// <summary>
    /// While false, SaveNotificationSettings returns at once. Enable clears it around Refresh,
    /// because setting a switcher's value there fires its listener.
    /// </summary>
    private bool doNotifyServer = true;

	private AppConfig config;
	private MessageBox messageBox;
	private bool connectFB;

	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="formManager">Экземпляр менеджера формы</param>
	/// <param name="localizationManager">Экземпляр менеджера локализации</param>
	/// <param name="config">Конфиг приложения</param>
	public SettingsFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config, MessageBox messageBox)
		: base(formManager, localizationManager)
	{
		this.config = config;
		this.messageBox = messageBox;
	}

	/// <summary>
	/// Сцена, на которой должен быть отображен элемент
	/// </summary>
	public override GuiSceneType Scene
	{
		get
		{
			return GuiSceneType.Lobby;
		}
	}

	/// <summary>
	/// Префаб окна
	/// </summary>
	public override string PrefabName
	{
		get
		{
			return "SettingsFrame";
		}
	}

	/// <summary>
	/// Инициализация controls
	/// </summary>
	protected override void InitFormControls()
	{
		//экран подключения социальной сети
		ConnectPanel = RootControl.Find("ConnectPanel");
		if (ConnectPanel != null)
		{
			TextMeshProUGUI nameLabel = ConnectPanel.FindComponent<TextMeshProUGUI>("Facebook.Text");
			if (nameLabel != null)
			{
				string networkName = localizationManager.GetSocialNetwork();
				// A name shorter than 10 characters is shown in full, otherwise the short form is
				// used; a 12-character name shows GetSocialNetworkShort().
				nameLabel.text = networkName.Length < 10 ? networkName : localizationManager.GetSocialNetworkShort();
			}
		}

		//подключена партнерка
		LikePanel = RootControl.Find("LikePanel");

		//партнерка
		GuiControl obj = RootControl.Find("SpinIcon");
		if (obj != null)
		{
			SpinIcon = obj.GetComponent<Image>();
		}

		// настройки подключения
		obj = RootControl.Find("ConnectText");
		if (obj != null)
		{
			TextMeshProUGUI text = obj.GetComponent<TextMeshProUGUI>();
			if (text != null)
			{
				// The settings_connect translation is a format string whose {0} is filled with the
				// network name.
				text.text = string.Format(localizationManager.Translate("settings_connect"), localizationManager.GetSocialNetwork());
			}
		}

		//кнопка для подключения партнерки если ее нет
		obj = RootControl.Find("LikeButton");
		if (obj != null)
		{
			LikeButton = obj.GetComponent<Button>();
			if (LikeButton != null)
			{
				// Opens the community URL and reports the action with false as the first flag;
				// Refresh reports the same "FbLike" label with true.
				LikeButton.onClick.AddListener(delegate()
				{
					if (formManager != null)
					{
						formManager.PlaySound("tap");
					}

					OpenURL(config.CommunityUrl);
					MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "SettingsForm", "FbLike");
				});
			}

			Image LikeImage = obj.GetComponent<Image>();
			if (LikeImage != null)
			{
				// Tints the button to the current network's colour and swaps its SocialImage
				// sprite; the login button below does the same.
				LikeImage.color = GuiCustomer.Instance.GetColorCurrectNetworkBtn();
			}

			Transform socialImage = obj.transform.FindTransformByName("SocialImage");
			if(socialImage != null)
			{
				Image actionImg1 = socialImage.gameObject.GetComponent<Image>();
				actionImg1.sprite = formManager.GetItemSprite(GuiCustomer.Instance.GetNameCurrentNetworkSprite());
			}
		}

		// отключение сети
		obj = RootControl.Find("DisconnectButton");
		if (obj != null)
		{
			DisconnectButton = obj.GetComponent<Button>();
			if (DisconnectButton != null)
			{
				DisconnectButton.onClick.AddListener(delegate ()
				{
					if (formManager != null)
					{
						// Plays the tap sound, hides the current message box and sets
						// nextMessageBox to DisconnectFB; nothing happens if formManager is null.
						formManager.PlaySound("tap");
						formManager.HideMessageBox();
						nextMessageBox = MessageBoxType.DisconnectFB;
					}
				});
			}
		}


		//кнопка для входа при подключенной поартнерке если пользователь не залогинен
		GuiControl LoginControl = RootControl.Find("LoginButton");
		if (LoginControl != null)
		{
			LoginButton = LoginControl.GetComponent<Button>();
			if (LoginButton != null)
			{
				LoginButton.onClick.AddListener(OnLoginButtonClick);
			}

			Image LikeImage = LoginControl.GetComponent<Image>();
			if (LikeImage != null)
			{
				LikeImage.color = GuiCustomer.Instance.GetColorCurrectNetworkBtn();
			}

			Transform socialImage = LoginControl.transform.FindTransformByName("SocialImage");
			if (socialImage != null)
			{
				Image actionImg1 = socialImage.gameObject.GetComponent<Image>();
				actionImg1.sprite = formManager.GetItemSprite(GuiCustomer.Instance.GetNameCurrentNetworkSprite());
			}
		}

		//Кнопка перехода в сообщество
		GuiControl communityControl = RootControl.Find("GameCommunityButton");
		if (communityControl != null)
		{
			communityButton = communityControl.GetComponent<Button>();
			if (communityButton != null)
			{
				communityButton.onClick.AddListener(delegate()
				{
					if (formManager != null)
					{
						formManager.PlaySound("tap");
						OpenURL(config.CommunityUrl);
					}
				});
			}
		}

		//Кнопка вызова техподдержки
		GuiControl supportControl = RootControl.Find("SupportButton");
		if (supportControl != null)
		{
			SupportButton = supportControl.GetComponent<Button>();
			if (SupportButton != null)
			{
				// supportScaleEffect is only looked up when the Button component exists.
				SupportButton.onClick.AddListener(SupportButtonClick);
				supportScaleEffect = supportControl.GetComponent<ScaleControlEffect>();
			}
		}

		//Кнопка вызова поля для ввода промокода
		GuiControl promocodeControl = RootControl.Find("PromocodeBtn");
		if (promocodeControl != null)
		{
			PromocodeButton = promocodeControl.GetComponent<Button>();
			if (PromocodeButton != null)
			{
				PromocodeButton.onClick.AddListener(PromocodeButtonClick);
			}
		}

		//ползунок Звуки
		GuiControl soundSliderControl = RootControl.Find("SoundSlider");
		if (soundSliderControl != null)
		{
			SoundSlider = soundSliderControl.GetComponent<Slider>();
			if (SoundSlider != null)
			{
				SoundSlider.onValueChanged.AddListener(delegate(float value)
				{
					// Writes straight into config.Settings; the value is saved to storage only in
					// Disable.
					config.Settings.SoundValue = value;
					if (SoundIcon != null)
					{
						SoundIcon.OnValueChanged(value);
					}

                    // Updates the remembered level and applies the volume; see
                    // SetSoundPanelValues.
                    SetSoundPanelValues();
                });
			}
		}

		//ползунок Музыка
		GuiControl musicSliderControl = RootControl.Find("MusicSlider");
		if (musicSliderControl != null)
		{
			MusicSlider = musicSliderControl.GetComponent<Slider>();
			if (MusicSlider != null)
			{
				MusicSlider.onValueChanged.AddListener(delegate(float value)
				{
					config.Settings.MusicValue = value;
					if (MusicIcon != null)
					{
						MusicIcon.OnValueChanged(value);
					}

                    SetMusicPanelValues();
                });
			}
		}

		//переключатель нападений на вас
		GuiControl attackStealSwitcherControl = RootControl.Find("AttackStealSwitcher");
		if (attackStealSwitcherControl != null)
		{
			AttackStealSwitcher = attackStealSwitcherControl.GetComponent<Slider>();
			if (AttackStealSwitcher != null)
			{
				AttackStealSwitcher.onValueChanged.AddListener(delegate(float value)
				{
					formManager.PlaySound("tap");
					// The switch is a Slider: exactly 1 means on and any other value means off.
					// The attack switch passes false, so the push manager is not re-initialised.
					config.Settings.AttackNotification = value == 1;
					SaveNotificationSettings(false);
				});
			}
		}

		//переключатель общих PUSH-настроек
		GuiControl generalSwitcherControl = RootControl.Find("GeneralSwitcher");
		if (generalSwitcherControl != null)
		{
			GeneralSwitcher = generalSwitcherControl.GetComponent<Slider>();
			if (GeneralSwitcher != null)
			{
				GeneralSwitcher.onValueChanged.AddListener(delegate(float value)
				{
					formManager.PlaySound("tap");
					config.Settings.GeneralNotification = value == 1;
					// Only the general switch passes true, which also re-initialises push.
					SaveNotificationSettings(true);
				});
			}
		}

		//Иконка звука
		SoundIcon = new SettingsFrameButton(RootControl.Find("SoundIcon"));
		if (SoundIcon != null)
		{
			// isOn restores the remembered level, and off sets the slider to 0. Setting the slider
			// fires its listener, so config and volume follow. Example: at 0.6, muting sets 0,
			// SoundValue stays 0.6, and unmuting sets 0.6 again.
			SoundIcon.OnClick += delegate(bool isOn)
			{
				formManager.PlaySound("tap");

				if (SoundSlider != null)
				{
					SoundSlider.value = isOn ? SoundValue : 0;
				}
			};
		}

		//Иконка музыки
		MusicIcon = new SettingsFrameButton(RootControl.Find("MusicIcon"));
		if (MusicIcon != null)
		{
			MusicIcon.OnClick += delegate(bool isOn)
			{
				formManager.PlaySound("tap");

				if (MusicSlider != null)
				{
					MusicSlider.value = isOn ? MusicValue : 0;
				}
			};
		}

		//блокирующая форму подложка звука
		GuiControl soundBG = RootControl.Find("SoundBackground");
		if (soundBG != null)
		{
			// The background only plays the tap sound when pressed.
			soundBG.onMouseDown += delegate(System.Object sender, System.EventArgs args)
			{
				formManager.PlaySound("tap");
			};
		}

		//блокирующая форму подложка музыки
		GuiControl musicBG = RootControl.Find("MusicBackground");
		if (musicBG != null)
		{
			musicBG.onMouseDown += delegate(System.Object sender, System.EventArgs args)
			{
				formManager.PlaySound("tap");
			};
		}

		//Версия клиента
		GuiControl verControl = RootControl.Find("VerText");
		if (verControl != null)
		{
			TextMeshProUGUI verText = verControl.GetComponent<TextMeshProUGUI>();
			// Shows "v" followed by config.Version.
			verText.text = string.Format("v{0}", config.Version);
		}
	}

	/// <summary>
	/// Нажатие на кнопку ввода промокода
	/// </summary>
	private void PromocodeButtonClick()
	{
		needShowPomocode = true;
		formManager.PlaySound("tap");
		// The promo-code box is opened later by HideReady, once this frame has hidden.
		this.messageBox.OnCloseClick();
	}

	/// <summary>
	/// Нажатие на кнопку входа
	/// </summary>
	private void OnLoginButtonClick()
	{
		formManager.PlaySound("tap");

		// PlayerPrefs "existLoginFb" defaults to "false". Only the exact string "true" takes the
		// direct login path, which runs in HideReady; any other value opens the connect message
		// box next.
		string testExistFb = PlayerPrefs.GetString("existLoginFb", "false");
		
		if (testExistFb == "true") {
			connectFB = true;
			this.messageBox.OnCloseClick();
		}else{
			nextMessageBox = MessageBoxType.FacebookConnect;
			formManager.HideMessageBox();
		}

		MonoSingleton<AnalyticsManager>.instance.SendCallToAction(false, "SettingsForm", "FbLogin");
	}


	//открытие ссылки в браузере
	private void OpenURL(string link)
	{
		Application.OpenURL(link);
	}

	/// <summary>
	/// Обработка события при закрытии экрана, переход к следующему объекту
	/// </summary>
	public override void HideReady()
	{
		// Both flags are cleared before they are acted on, so a later HideReady does not repeat
		// the action. When connectFB is set, a pending promo-code flag stays set and is not
		// handled on this pass.
		if (connectFB) {
			connectFB = false;
			// Shows an empty login form and restarts StartGameManager, then starts the social
			// login with the two callbacks below.
			formManager.ShowEmptyLoginForm ();
			StartGameManager.Instance.Restart ();
			SocialNetworkManager.Instance.Login (onLoginSuccess, OnLoginFail);
		} else {
			if (needShowPomocode) {
				needShowPomocode = false;
				formManager.OpenMessageBox(MessageBoxType.Promocode);
			}
		}
		base.HideReady ();
	}

	private void onLoginSuccess(System.Object sender, SocialEventArgs e)
	{
		// сохраним данные соц. сети, будут использоваться при следующем входе
		LobbyManager.Instance.Start(() => {
			LoginManager.Instance.onLoginCompleted(sender, e);
		});

		if (ConnectPanel != null)
		{
			ConnectPanel.gameObject.SetActive(false);
		}

		if (LikePanel != null)
		{
			LikePanel.gameObject.SetActive(true);
		}
	}

	private void OnLoginFail(System.Object sender, SocialEventArgs e)
	{
		// On failure the lobby is started with a callback that shows the login form in its
		// can't-connect state.
		LobbyManager.Instance.Start(FormManager.Instance.ShowLoginFormAndCantConnetc);
	}

    //обновление плавности панели громкости музыки
    private void SetMusicPanelValues()
    {
        if (MusicSlider != null)
        {
            // A slider at 0 leaves MusicValue unchanged, so unmute can restore it. The volume
            // itself is applied with the real value, including 0.
            MusicValue = MusicSlider.value > 0 ? MusicSlider.value : MusicValue;
            FormManager.Instance.SetMusicVolume(MusicSlider.value);
        }
    }

    //обновление плавности панели громкости
    private void SetSoundPanelValues()
    {
        if (SoundSlider != null)
        {
            SoundValue = SoundSlider.value > 0 ? SoundSlider.value : SoundValue;
            FormManager.Instance.SetSoundVolume(SoundSlider.value);
        }
    }

	//Open LinkButton
	private void SupportButtonClick()
	{
		formManager.PlaySound("tap");

		supportScaleEffect.DefaultScaleAnim ();


		// Builds SupportUrl + two-letter language + "&loginId=" + login name. For example,
		// language code "de" gives "de". CultureInfo.GetCultureInfo throws if the code is not a
		// known culture name.
		CultureInfo ci = CultureInfo.GetCultureInfo(localizationManager.currentLanguageCode);
		string twolettersLocale = ci.TwoLetterISOLanguageName;
		string linkTo = string.Format("{0}{1}&loginId={2}", config.SupportUrl, twolettersLocale, ClientTransportManager.Instance.GetLoginName());

		if (!string.IsNullOrEmpty(linkTo))
		{
			OpenURL(linkTo);
		}
	}

	/// <summary>
	/// Обновление настроек
	/// </summary>
	private void Refresh()
	{
		if (SoundSlider != null)
		{
			// Setting the slider fires its listener whenever the value changes, which writes the
			// same value back to config and applies the volume.
			SoundSlider.value = config.Settings.SoundValue;
            // A stored 0 is remembered as 1, so unmuting after a muted start gives full volume.
            SoundValue = config.Settings.SoundValue > 0 ? config.Settings.SoundValue : 1;
			if (SoundIcon != null)
			{
				SoundIcon.OnValueChanged(config.Settings.SoundValue);	// звук
			}
		}

		if (MusicSlider != null)
		{
			MusicSlider.value = config.Settings.MusicValue;
            MusicValue = config.Settings.MusicValue > 0 ? config.Settings.MusicValue : 1;
			if (MusicIcon != null)
			{
				MusicIcon.OnValueChanged(config.Settings.MusicValue);	// музыка
			}
		}

		if (AttackStealSwitcher != null)
		{
			// Booleans map to 1 or 0. The listeners this fires are kept from the server by
			// doNotifyServer being false during Enable.
			AttackStealSwitcher.value = config.Settings.AttackNotification ? 1 : 0;
		}

		if (GeneralSwitcher != null)
		{
			GeneralSwitcher.value = config.Settings.GeneralNotification ? 1 : 0;
		}

		if (ConnectPanel != null)
		{
			ConnectPanel.gameObject.SetActive(!SocialNetworkManager.Instance.IsLoginned);
		}

		if (LikePanel != null)
		{
			LikePanel.gameObject.SetActive(SocialNetworkManager.Instance.IsLoginned);
		}

		// Reports that both call-to-action buttons were shown, as a JSON array of their labels.
		var list = new ArrayList(2)
		{
			"FbLogin", 
			"FbLike"
		};

		string jsonList = JSON.JsonEncode (list);

		MonoSingleton<AnalyticsManager>.instance.SendCallToAction(true, "SettingsForm", jsonList);
	}

	public override void Enable()
	{
		// The order matters: the flag must be off before Refresh and back on after it, or opening
		// the screen would send saveNotificationSettings.
		doNotifyServer = false;
		Refresh();
		doNotifyServer = true;
		base.Enable();
	}

	public override void Disable()
	{
		//save
		config.Settings.SaveSettings();

		base.Disable();
	}

	//Отправка сообщения о сохранении настроек
	private void SaveNotificationSettings(bool updateServerPush)
	{
		if (!doNotifyServer)
			return;

		// Sends the general flag first and the attack flag second.
		ClientTransportManager.SendCommand("saveNotificationSettings", new object[] { config.Settings.GeneralNotification, config.Settings.AttackNotification });

		if (updateServerPush)
			IPushManager.Instance.Init();
	}
}
