/*
 * Shows one entry of the settings menu: an icon, a translated title and a count badge. It raises
 * OnClick with its SettingsMenuEnum when pressed. InitFormControls finds the controls and hides
 * the badge; SetData and SetNotification then fill them in, skipping any control that was not
 * found.
 */
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Кнопка для формы настроек
/// </summary>
class SettingsMenuFrame : GuiFrame
{
	public delegate void CloseClick(SettingsMenuEnum type);
	/// <summary>
	/// Stays null with no subscribers; the click handler checks for that before raising it.
	/// </summary>
	public event CloseClick OnClick;

	private GuiControl Notification;

	private Button Button;

	private Image Icon;
	private TextMeshProUGUI Title;
	private TextMeshProUGUI NotificationText;

	public SettingsMenuEnum CurrentMenu { get; private set; }
	public int NotificationValue { get; private set; }

	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="formManager">Экземпляр менеджера формы</param>
	/// <param name="localizationManager">Экземпляр менеджера локализации</param>
	public SettingsMenuFrame(FormManager formManager, LocalizationManager localizationManager)
		: base(formManager, localizationManager)
	{
		CurrentMenu = SettingsMenuEnum.None;
		NotificationValue = 0;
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
			return "SettingsMenuFrame";
		}
	}

	/// <summary>
	/// Инициализация controls
	/// </summary>
	protected override void InitFormControls()
	{
		// The root control itself is the clickable button, and it reports whatever CurrentMenu
		// holds at click time.
		Button = RootControl.GetComponent<Button>();
		if (Button != null)
		{
			Button.onClick.AddListener(delegate()
			{
				if (OnClick != null)
				{
					OnClick(CurrentMenu);
				}
			});
		}

		GuiControl control = RootControl.Find("Icon");
		if (control != null)
		{
			Icon = control.GetComponent<Image>();
		}

		control = RootControl.Find("Title");
		if (control != null)
		{
			Title = control.GetComponent<TextMeshProUGUI>();
		}

		Notification = RootControl.Find("Notification");
		if (Notification != null)
		{
			control = Notification.Find("NotificationText");
			if (control != null)
			{
				NotificationText = control.GetComponent<TextMeshProUGUI>();
			}
			// The badge stays hidden until SetNotification gets a positive count.
			Notification.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Установка данных
	/// </summary>
	/// <param name="type">Тип меню</param>
	public void SetData(SettingsMenuEnum type)
	{
		if (Icon != null)
		{
			Icon.sprite = formManager.GetSettingsIconSprite(type);
			formManager.CorrectAlphaMaterial(Icon);
			// The icon is disabled when no sprite exists for the type.
			Icon.enabled = Icon.sprite != null;
		}

		if (Title != null)
		{
			// The key uses the enum's numeric value; a type with value 3 reads "settings_menu_3".
			Title.text = localizationManager.Translate("settings_menu_" + (int)type);
		}

		CurrentMenu = type;
	}

	/// <summary>
	/// Установка уведомления
	/// </summary>
	/// <param name="value">Кол-во</param>
	public void SetNotification(int value)
	{
		if (Notification != null)
		{
			// The badge shows only for positive counts, but the text and NotificationValue are
			// still set for 0 or negative counts.
			Notification.gameObject.SetActive(value > 0);
		}

		if (NotificationText != null)
		{
			NotificationText.text = value.ToString();
		}

		NotificationValue = value;
	}
}
