/*
 * Runs the new-player screen: a name field, one avatar picked from AVA_COUNT ids with arrow
 * buttons, and a save button. Show registers the savePlayerData reply handler and starts a short
 * demo timed by OnUpdate. When the demo ends, the avatar is enabled, a random avatar and matching
 * name are chosen, the arrows start a looping breath scale, and the keyboard opens. Saving sends
 * the name and avatar id; OnRename commits them to PlayerData only on a zero respCode, then hides
 * the form and raises OnSaveName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal class CreatePlayerForm : GuiForm
{
	private const float TIMEOUT_WAVE = 0.15f;

	private const float TIMEOUT_BREATH = 3f;

	/// <summary>
	/// Avatar ids run from 0 to AVA_COUNT - 1. Both the random pick and the arrow wrap-around use
	/// this bound.
	/// </summary>
	private const int AVA_COUNT = 20;

	/// <summary>
	/// Name parts for GetRandomName, picked uniformly. A full name is a first name and a surname
	/// joined by a space.
	/// </summary>
	private static List<string> surname = new List<string>
	{
		"Drim",
		"Fast",
		"Krip",
		"Slow",
		"Bust",
		"Brey",
		"Loyl",
		"Krit",
		"Bard",
		"Trog",
		"Best",
		"Gest",
		"Gong",
		"Grog",
		"Etan",
		"Keil",
		"Roar",
		"Arni",
		"Like",
		"Link",
		"Crew",
		"Jira"
	};

	private static List<string> male_name = new List<string>
	{
		"Alan",
		"Alex",
		"Lake",
		"Carl",
		"Cody",
		"Eric",
		"Fred",
		"Hugh",
		"Ian",
		"Jack",
		"Jake",
		"John",
		"Juan",
		"Kyle",
		"Luke",
		"Neil",
		"Owen",
		"Ryan",
		"Sean",
		"Seth"
	};

	private static List<string> female_name = new List<string>
	{
		"Ada",
		"Ann",
		"Ava",
		"Ella",
		"Erin",
		"Jada",
		"Jane",
		"Leah",
		"Lily",
		"Lucy",
		"Mary",
		"Maya",
		"Mia",
		"Nora",
		"Rita",
		"Rose",
		"Sara",
		"Zoe"
	};

	private GuiControl avatarHolder;

	private InputField inputNameField;

	private Button saveButton;

	private Button leftButton;

	private Button rightButton;

	private ScaleControlEffect leftImageScale;

	private ScaleControlEffect rightImageScale;

	private TextMeshProUGUI backText;

	/// <summary>
	/// The name is captured when saving, so OnRename stores what was sent even if the field changed
	/// in the meantime.
	/// </summary>
	private string lastSavedName = string.Empty;

	/// <summary>
	/// The last name this form generated. While the field still equals it, the name counts as
	/// untouched and may be replaced.
	/// </summary>
	private string lastGeneratedname = string.Empty;

	/// <summary>
	/// True while the demo runs. The breath animation and avatar selection start only after it
	/// clears.
	/// </summary>
	private bool inDemo;

	private int avatarId;

	private AvatarFrame avatar;

	/// <summary>
	/// Fixed time of the last demo tick, used to space ticks more than 0.15 s apart.
	/// </summary>
	private float lastTime;

	private bool generatedNameChanged;

	/// <summary>
	/// Keeps the arrow breath loop restarting. Clicking an arrow clears it.
	/// </summary>
	private bool inBreath;

	public CreatePlayerForm(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
	{
	}

	public event EventHandler OnSaveName;

	public override GuiSceneType Scene
	{
		get
		{
			return GuiSceneType.Lobby;
		}
	}

	public override FormType Type
	{
		get
		{
			return FormType.PlayerForm;
		}
	}

	public override string PrefabName
	{
		get
		{
			return "CreatePlayerForm";
		}
	}

	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);
		// Without the prefab root, no controls are looked up and every control field stays null.
		if (this.Root == null || this.RootControl == null)
		{
			return;
		}
		this.InitControls();
	}

	public void InitControls()
	{
		GuiControl guiControl = this.RootControl.Find("InputNameField");
		if (guiControl != null)
		{
			this.inputNameField = guiControl.GetComponent<InputField>();
			this.inputNameField.onValueChanged.AddListener(new UnityAction<string>(this.onChangeText));
		}
		GuiControl guiControl2 = this.RootControl.Find("Placeholder");
		if (guiControl2 != null)
		{
			this.backText = guiControl2.GetComponent<TextMeshProUGUI>();
		}
		GuiControl guiControl3 = this.RootControl.Find("SaveButton");
		if (guiControl3 != null)
		{
			this.saveButton = guiControl3.GetComponent<Button>();
			this.saveButton.onClick.AddListener(new UnityAction(this.SaveButtonClick));
		}
		GuiControl guiControl4 = this.RootControl.Find("LeftButton");
		if (guiControl4 != null)
		{
			this.leftButton = guiControl4.GetComponent<Button>();
			this.leftButton.onClick.AddListener(new UnityAction(this.OnLeftClick));
		}
		GuiControl guiControl5 = this.RootControl.Find("RightButton");
		if (guiControl5 != null)
		{
			this.rightButton = guiControl5.GetComponent<Button>();
			this.rightButton.onClick.AddListener(new UnityAction(this.OnRightClick));
		}
		GuiControl guiControl6 = this.RootControl.Find("RightImage");
		if (guiControl6 != null)
		{
			this.rightImageScale = guiControl6.GetComponent<ScaleControlEffect>();
		}
		GuiControl guiControl7 = this.RootControl.Find("LeftImage");
		if (guiControl7 != null)
		{
			this.leftImageScale = guiControl7.GetComponent<ScaleControlEffect>();
		}
		this.avatarHolder = this.RootControl.Find("AvatarHolder");
		this.GenerateAvatars();
		// OnUpdate is called every frame for the rest of the form's life and drives the demo.
		this.RootGuiControl.OnUpdate += new EventHandler(this.OnUpdate);
	}

	private void SaveButtonClick()
	{
		if (this.inputNameField != null)
		{
			this.lastSavedName = this.inputNameField.text;
			// The reply arrives through OnRename, which Show registers for savePlayerData.
			ClientTransportManager.Instance.Transport.SendCommand("savePlayerData", new object[]
			{
				this.lastSavedName,
				this.avatarId.ToString(),
				0,
				0
			});
			this.formManager.PlaySound("tap");
		}
	}

	private void OnRename(Command cmd)
	{
		if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
		{
			Hashtable hashtable = cmd.Body as Hashtable;
			if (hashtable != null)
			{
				// Any non-zero respCode only logs an error; the form stays open and PlayerData is
				// unchanged.
				int respCode = hashtable.TryGet("respCode", 0);
				if (respCode != 0)
				{
					ILogger.Instance.Send("Error on rename params");
				}
				else
				{
					// On success the saved name and the avatar id as it is now are committed. The
					// form is then hidden, and lobby forms are shown only if the tutorial is
					// complete.
					PlayerData.playerName = this.lastSavedName;
					PlayerData.avatarId = this.avatarId.ToString();
					this.Hide();
					if (this.formManager != null && this.formManager.isTutorialComplete)
					{
						this.formManager.ShowLobbyForms(true);
					}
					if (this.OnSaveName != null)
					{
						this.OnSaveName(this, EventArgs.Empty);
					}
				}
			}
		}
	}

	public override void Hide()
	{
		// After the callback is removed, a savePlayerData reply that arrives once the form is
		// hidden is not handled here.
		ClientTransportManager.Instance.Transport.RemoveCallback("savePlayerData", new CommandHandler(this.OnRename));
		base.Hide();
	}

	public override void Dispose()
	{
		// Unhooks the breath loop from both arrow effects before the controls are released.
		this.ResetBreathAnim();
		if (this.saveButton != null)
		{
			this.saveButton.onClick.RemoveAllListeners();
			this.saveButton = null;
		}
		this.inputNameField = null;
		ClientTransportManager.Instance.Transport.RemoveCallback("savePlayerData", new CommandHandler(this.OnRename));
		base.Dispose();
	}

	public override void Show()
	{
		base.Show();
		// Registered on every Show and removed in Hide, so it is attached only while the form is
		// shown.
		ClientTransportManager.Instance.Transport.AddCallback("savePlayerData", new CommandHandler(this.OnRename));
		this.PlayDemo();
	}

	public void PlayDemo()
	{
		// PlayDemo raises avatarId by one. Starting from 0 it becomes 1, so OnUpdate ends the demo
		// on its first tick past 0.15 s.
		this.avatar.FullMode(false);
		this.inDemo = true;
		this.avatarId++;
		this.lastTime = Time.fixedTime;
	}

	private void onChangeText(string val)
	{
		if (this.inputNameField.text.Length > 0)
		{
			if (this.inputNameField != null && this.saveButton != null)
			{
				// Save is enabled only for names of 1 to 10 characters; an empty field disables
				// it.
				this.saveButton.interactable = (this.inputNameField.text.Length <= 10 && this.inputNameField.text.Length > 0);
			}
		}
		else
		{
			this.saveButton.interactable = (this.inputNameField != null && this.inputNameField.text.Length > 0);
		}
	}

	private void OnUpdate(object sender, EventArgs e)
	{
		// A tick happens once fixed time has moved on more than 0.15 s. While avatarId is below 1,
		// each tick shows the next id; otherwise the demo ends.
		if (this.inDemo && Time.fixedTime - this.lastTime > 0.15f)
		{
			if (this.avatarId < 1)
			{
				if (this.UpdatePicture())
				{
					this.avatar.FullMode(false);
				}
				this.lastTime = Time.fixedTime;
				this.avatarId++;
			}
			else
			{
				this.inDemo = false;
				this.avatar.Enable();
				this.PrepareToSelect();
			}
		}
	}

	private void PrepareToSelect()
	{
		// Picks the final random avatar and name, then starts the arrow breath. While the form is
		// open, it also focuses the field and opens the touch keyboard.
		this.GenerateRandomAvatar();
		if (this.UpdatePicture())
		{
			this.avatar.FullMode(false);
		}
		this.PlayBreath();
		if (this.IsOpen)
		{
			this.inputNameField.ActivateInputField();
			TouchScreenKeyboard.Open(this.inputNameField.text, TouchScreenKeyboardType.Default, false, false, false, true);
		}
	}

	private void GenerateAvatars()
	{
		// One AvatarFrame under AvatarHolder is reused for every id, and it stays disabled until
		// the demo ends.
		AvatarFrameData data = new AvatarFrameData(this.avatarId.ToString(), -1, -1, string.Empty, string.Empty);
		this.avatar = new AvatarFrame(this.formManager, this.localizationManager);
		this.avatar.SetItemFrame(this.avatarHolder.gameObject.transform);
		this.avatar.Data = data;
		this.avatar.Disable();
	}

	private void GenerateRandomAvatar()
	{
		System.Random random = new System.Random();
		// Next(AVA_COUNT) returns 0 to 19.
		int avatarIndex = random.Next(AVA_COUNT);
		this.SetAvatarIndex(avatarIndex, false);
		this.inputNameField.text = this.GenerateRandomName(avatarIndex);
	}

	private string GenerateRandomName(int val)
	{
		// Text the player typed is kept; a name is generated only while the field still holds the
		// last generated one. Even indices give a male first name and odd ones a female first
		// name, so index 4 takes from male_name.
		if (this.inputNameField.text != this.lastGeneratedname)
		{
			return this.inputNameField.text;
		}
		bool gender = val % 2 == 0;
		this.lastGeneratedname = CreatePlayerForm.GetRandomName(gender);
		return this.lastGeneratedname;
	}

	public void SetAvatarIndex(int val, bool useAnimation = false)
	{
		this.avatarId = val;
		this.UpdatePicture();
	}

	private bool UpdatePicture()
	{
		bool result = false;
		if (this.avatar != null)
		{
			// Returns false only when no avatar frame exists yet; otherwise the frame gets new
			// data for avatarId.
			this.avatar.Data = new AvatarFrameData(this.avatarId.ToString(), -1, -1, string.Empty, string.Empty);
			result = true;
		}
		return result;
	}

	private void OnLeftClick()
	{
		this.formManager.PlaySound("tutorial_list_flag");
		// Steps left with wrap-around, so 0 goes to 19. The click also stops the breath loop and
		// plays the default scale on this arrow.
		int avatarIndex = this.avatarId - 1;
		if (avatarIndex < 0)
		{
			avatarIndex = AVA_COUNT - 1;
		}
		this.SetAvatarIndex(avatarIndex, false);
		if (!this.generatedNameChanged)
		{
			this.inputNameField.text = this.GenerateRandomName(avatarIndex);
		}
		if (this.inBreath)
		{
			this.inBreath = false;
		}
		this.ResetBreathAnim();
		if (this.leftImageScale != null)
		{
			this.leftImageScale.DefaultScaleAnim();
		}
	}

	private void OnRightClick()
	{
		this.formManager.PlaySound("tutorial_list_flag");
		// Steps right, with 19 wrapping to 0, and stops the breath the same way OnLeftClick does.
		int avatarIndex = this.avatarId + 1;
		if (avatarIndex >= AVA_COUNT)
		{
			avatarIndex = 0;
		}
		this.SetAvatarIndex(avatarIndex, false);
		if (!this.generatedNameChanged)
		{
			this.inputNameField.text = this.GenerateRandomName(avatarIndex);
		}
		if (this.inBreath)
		{
			this.inBreath = false;
		}
		this.ResetBreathAnim();
		if (this.rightImageScale != null)
		{
			this.rightImageScale.DefaultScaleAnim();
		}
	}

	private void PlayBreath()
	{
		// Does nothing during the demo. Otherwise it subscribes to both arrow effects, so each
		// finished scale restarts the breath.
		if (!this.inDemo)
		{
			this.lastTime = Time.fixedTime;
			this.inBreath = true;
			this.PrepareBreathEvents();
			this.BreathAnimStart();
		}
	}

	private void OnBreathAnim(object sender, EventArgs e)
	{
		// Restarts both arrows while inBreath holds. Once it is cleared, the next finish
		// unsubscribes instead.
		if (this.inBreath)
		{
			this.BreathAnimStart();
		}
		else
		{
			this.ResetBreathAnim();
		}
	}

	private void PrepareBreathEvents()
	{
		if (this.leftImageScale != null && this.rightImageScale != null)
		{
			this.leftImageScale.OnScaleFinish += new EventHandler(this.OnBreathAnim);
			this.rightImageScale.OnScaleFinish += new EventHandler(this.OnBreathAnim);
		}
	}

	private void ResetBreathAnim()
	{
		if (this.leftImageScale != null && this.rightImageScale != null)
		{
			this.leftImageScale.OnScaleFinish -= new EventHandler(this.OnBreathAnim);
			this.rightImageScale.OnScaleFinish -= new EventHandler(this.OnBreathAnim);
		}
	}

	private void BreathAnimStart()
	{
		// A random start delay shared by both arrows. Range(0, 100) on ints gives 0 to 99, so the
		// delay is 0 to 0.495 s.
		float time = (float)UnityEngine.Random.Range(0, 100) / 200f;
		this.StartBreathScale(this.leftImageScale, time);
		this.StartBreathScale(this.rightImageScale, time);
	}

	private void StartBreathScale(ScaleControlEffect scfx, float timeFx)
	{
		if (scfx != null)
		{
			scfx.Reset();
			scfx.transform.localScale = Vector3.one;
			// Keyframes are 1, 1.4 and 1 in x and y, paired with times of the delay, 1 and 1. With
			// BreathEnable off, every keyframe stays at 1, so the arrows do not grow.
			List<Vector3> list = new List<Vector3>
			{
				Vector3.one,
				new Vector3(1.4f, 1.4f, 1f),
				Vector3.one
			};
			List<float> list2 = new List<float>
			{
				timeFx,
				1f,
				1f
			};
			if (!this.formManager.BreathEnable)
			{
				for (int i = 0; i < list.Count; i++)
				{
					list[i] = Vector3.one;
				}
			}
			scfx.Scale(list, list2);
		}
	}

	private static string getRandomString(System.Random rnd, List<string> lst)
	{
		return lst[rnd.Next(lst.Count)];
	}

	internal static string GetRandomName(bool gender)
	{
		// Each call makes a new Random that both picks share. For example, gender true gives a
		// male_name entry followed by a surname.
		System.Random rnd = new System.Random();
		return (!gender) ? (CreatePlayerForm.getRandomString(rnd, CreatePlayerForm.female_name) + " " + CreatePlayerForm.getRandomString(rnd, CreatePlayerForm.surname)) : (CreatePlayerForm.getRandomString(rnd, CreatePlayerForm.male_name) + " " + CreatePlayerForm.getRandomString(rnd, CreatePlayerForm.surname));
	}
}
