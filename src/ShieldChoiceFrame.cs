using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Three shield buttons each report their DefendType and then close the menu.
/// </summary>
class ShieldChoiceFrame : GuiFrame
{
	public System.Action<DefendType> OnShieldClick;

	private Button shieldBlue;
	private Button shieldRed;
	private Button shieldYellow;

	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="formManager">Экземпляр менеджера формы</param>
	/// <param name="localizationManager">Экземпляр менеджера локализации</param>
	public ShieldChoiceFrame(FormManager formManager, LocalizationManager localizationManager)
		: base(formManager, localizationManager)
	{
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
			return "ShieldChoiceFrame";
		}
	}

	/// <summary>
	/// Инициализация controls
	/// </summary>
	protected override void InitFormControls()
	{
		//shield blue attack
		GuiControl obj = RootControl.Find("Shield1base");
		// No null checks here. The prefab must contain Shield1base, Shield2base, Shield3base and
		// empty, each with a Button, or initialisation throws.
		shieldBlue = obj.GetComponent<Button>();
		shieldBlue.onClick.AddListener(() => 
		{
			OnShieldClickEvent(DefendType.Attack);
		});

		//shield red spin
		obj = RootControl.Find("Shield2base");
		shieldRed = obj.GetComponent<Button>();
		shieldRed.onClick.AddListener (() => 
		{
			OnShieldClickEvent(DefendType.Spin);
		});

		//shield gold
		obj = RootControl.Find("Shield3base");
		shieldYellow = obj.GetComponent<Button>();
		shieldYellow.onClick.AddListener (() => 
		{
			OnShieldClickEvent(DefendType.Gold);
		});

		//final
		obj = RootControl.Find("empty");
		Button FinalClickBtn = obj.GetComponent<Button>();
	}

	/// <summary>
	/// The callback runs before Disable, so the handler sees the frame still enabled.
	/// </summary>
	private void OnShieldClickEvent(DefendType shield)
	{
		if (OnShieldClick != null) 
		{
			OnShieldClick (shield);
		}

		//close menu
		Disable ();
	}
}
