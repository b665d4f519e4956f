/*
 * Runs a lobby form where the player picks a dragon color from 24 indices and saves it. Init finds
 * the buttons, scale images, text and holder, builds one AvatarFrame and hooks OnUpdate to the
 * root control's update event. Show starts a short demo that advances colorId and plays the fly
 * effect; OnUpdate ends it after TIMEOUT_WAVE seconds, enables the frame, jumps to a random color
 * and starts a looping breath scale on the arrow images. Arrow clicks step colorId with
 * wrap-around and stop the breath loop; the save button stores the color, sends it to the server
 * and raises OnSaveName.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class DragonSelectForm : GuiForm
{
    #region Variables

    #region Const

    private const float TIMEOUT_WAVE = 0.15f;
    private const float TIMEOUT_BREATH = 3.0f;
    /// <summary>
    /// Number of selectable colors; valid colorId values run from 0 to AVA_COUNT - 1, and arrow
    /// clicks wrap inside that range.
    /// </summary>
    private const int AVA_COUNT = 24;
    
    #endregion

    #region MonoBehaviour

    private FxManager fxManager;

    #endregion

    #region GUI Controls

    private GuiControl avatarHolder;
    private InputField inputNameField;
    private Button saveButton;
    private Button leftButton;
    private Button rightButton;
    private ScaleControlEffect leftImageScale;
    private ScaleControlEffect rightImageScale;
    private TextMeshProUGUI DragonText;
    private TextMeshProUGUI backText;

    #endregion

    /// <summary>
    /// True from PlayDemo until OnUpdate ends the demo; while it is set, PlayBreath does nothing.
    /// </summary>
    private bool inDemo;
    /// <summary>
    /// Current color index: it becomes the avatar data name, is cast to DragonColorType for the
    /// effect and is sent to the server as a string.
    /// </summary>
    private int colorId;

    /// <summary>
    /// Fetched from fxManager in PlayDemo and Hide, and passed to SetDragonColor on each picture
    /// update.
    /// </summary>
    private DragonColorSelectFxBehaviour dragonFx;

    private AvatarFrame avatar;

    /* Animation */
    private float lastTime;
    /// <summary>
    /// While true, each OnScaleFinish from an arrow image restarts the breath; once cleared, the
    /// next finish unsubscribes instead.
    /// </summary>
    private bool inBreath;

    #endregion
    
    #region Constructors & Destructor

    public DragonSelectForm(FormManager formManager, LocalizationManager localizationManager,
        FxManager fxManager) : base(formManager, localizationManager)
    {
        this.fxManager = fxManager;
    }

    #endregion

    #region Events

    public event EventHandler OnSaveName;

    #endregion

    #region Props

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.ColorSelectForm; }
    }

    public override string PrefabName
    {
        get { return "ColorDragonSelectForm"; }
    }

    #endregion

    #region Public

    /// <summary>
    /// Show depends on Init having reached InitControls, because PlayDemo uses the avatar frame
    /// built there.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }
        
        InitControls();
    }

    /// <summary>
    /// Builds the single avatar frame under avatarHolder, named by the current colorId and typed as
    /// a dragon; it stays disabled until OnUpdate ends the demo.
    /// </summary>
    private void GenerateColors()
    {
        var name = colorId.ToString();
        
        var avaData = new AvatarFrameData(name, -1, -1, string.Empty, string.Empty);

        var itemFrame = new AvatarFrame(formManager, localizationManager);
        itemFrame.SetItemFrame(avatarHolder.gameObject.transform);
        itemFrame.Data = avaData;
        itemFrame.AvaType = AvatarType.Dragon;
        itemFrame.Disable();

        avatar = itemFrame;
    }

    #endregion

    #region Actions

    /// <summary>
    /// The chosen color goes to formManager and to the server before OnSaveName listeners run. The
    /// command carries player name, avatar id, shield and colorId, with the last two sent as
    /// strings.
    /// </summary>
    private void SaveButtonClick()
    {
        formManager.DragonColor = (DragonColorType)colorId;
        
        ClientTransportManager.Instance.Transport.SendCommand("savePlayerData",
            new object[] { PlayerData.playerName, PlayerData.avatarId, PlayerData.shield.ToString(), colorId.ToString() });

        if (OnSaveName != null)
            OnSaveName(this, EventArgs.Empty);

        formManager.PlaySound("tap");
    }

    #endregion

    #region Animation

    public override void Show()
    {
        base.Show();
        PlayDemo();
    }

    public override void Hide()
    {
        // The fly-away effect starts before the base hide runs.
        dragonFx = fxManager.GetDragonColorSelectFxBehaviour() as DragonColorSelectFxBehaviour;
        dragonFx.PlayFlyAwayAnimation();
        base.Hide();
    }

    /// <summary>
    /// Collapses the frame, starts the demo and the fly effect, and stamps lastTime so that
    /// OnUpdate waits TIMEOUT_WAVE seconds of fixed time before acting.
    /// </summary>
    public void PlayDemo()
    {
        avatar.FullMode(false);
        inDemo = true;
        colorId++;
        lastTime = Time.fixedTime;
        
        // FX
        dragonFx = fxManager.GetDragonColorSelectFxBehaviour() as DragonColorSelectFxBehaviour;
        dragonFx.PlayFlyAnimation();
    }

    /// <summary>
    /// Returns true only when an avatar frame exists to take the new data; the text clear and the
    /// effect color update run either way.
    /// </summary>
    private bool UpdatePicture()
    {
        bool fullMode = false;
        
        if (avatar != null)
        {
            avatar.Data = new AvatarFrameData(colorId.ToString(), -1, -1, string.Empty, string.Empty);
            fullMode = true;
        }
        
        UpdateText();
        
        fxManager.SetDragonColor((DragonColorType) colorId, dragonFx);
        
        return fullMode;
    }

    /// <summary>
    /// Leaves DragonText empty whenever the prefab provides it.
    /// </summary>
    private void UpdateText()
    {
        if (DragonText != null)
        {
            DragonText.text = string.Empty;
        }
    }

    /// <summary>
    /// Runs on every root control update. Example: colorId 0 before Show becomes 1 in PlayDemo, so
    /// the first tick more than 0.15 s later takes the else branch, which ends the demo, enables
    /// the frame and picks a random color. The if branch steps one index per TIMEOUT_WAVE while
    /// colorId is below 1.
    /// </summary>
    private void OnUpdate(object sender, EventArgs e)
    {
        if (inDemo && Time.fixedTime - lastTime > TIMEOUT_WAVE)
        {
            if (colorId < 1)
            {
                if (UpdatePicture())
                {
                    avatar.FullMode(false);
                }

                lastTime = Time.fixedTime;
                colorId ++;
            }
            else
            {
                inDemo = false;
                avatar.Enable();
                PrepareToSelect();
            }
        }
    }

    #region Select dragon by user

    /// <summary>
    /// Picks the random color first, then starts the breath loop, which needs inDemo to be cleared
    /// already.
    /// </summary>
    private void PrepareToSelect()
    {
        GenerateRandomAvatar();
        PlayBreath();
    }

    #endregion

    #endregion

    #region Select Dragon

    private void GenerateRandomAvatar()
    {
        // A new generator is created on each call; Next(AVA_COUNT) yields 0 to 23.
        var rnd = new System.Random();

        var avaId = rnd.Next(AVA_COUNT);
        SetAvatarIndex(avaId);
    }

    /// <summary>
    /// Stores val without a range check, so callers must keep it within 0 to AVA_COUNT - 1, then
    /// refreshes the frame, text and effect color.
    /// </summary>
    public void SetAvatarIndex(int val, bool useAnimation = false)
    {
        colorId = val;
        UpdatePicture();
    }

    /// <summary>
    /// Steps back one color, wrapping 0 to 23. It stops the breath loop by clearing inBreath and
    /// removing the finish handlers, then plays the left image's default scale.
    /// </summary>
    private void OnLeftClick()
    {
        formManager.PlaySound("tutorial_list_flag");
        var tmpId = colorId;
        tmpId--;

        if (tmpId < 0)
        {
            tmpId = AVA_COUNT - 1;
        }

        SetAvatarIndex(tmpId);

        if (inBreath)
        {
            inBreath = false;
        }

        ResetBreathAnim();

        if (leftImageScale != null)
        {
            leftImageScale.DefaultScaleAnim();
        }
    }

    /// <summary>
    /// Mirrors OnLeftClick: 23 wraps to 0, and the right image plays its default scale.
    /// </summary>
    private void OnRightClick()
    {
        formManager.PlaySound("tutorial_list_flag");
        var tmpId = colorId;
        tmpId++;

        if (tmpId >= AVA_COUNT)
        {
            tmpId = 0;
        }

        SetAvatarIndex(tmpId);

        if (inBreath)
        {
            inBreath = false;
        }

        ResetBreathAnim();

        if (rightImageScale != null)
        {
            rightImageScale.DefaultScaleAnim();
        }
    }

    #endregion

    #region Animation For Buttons

    /// <summary>
    /// Runs only after the demo. Each call subscribes the finish handlers again, so calls without a
    /// ResetBreathAnim in between stack extra subscriptions.
    /// </summary>
    private void PlayBreath()
    {
        if (!inDemo)
        {
            lastTime = Time.fixedTime;
            inBreath = true;
            PrepareBreathEvents();
            BreathAnimStart();
        }
    }

    /// <summary>
    /// Called when an arrow image finishes scaling; it restarts the breath while inBreath holds and
    /// otherwise unsubscribes, which ends the loop.
    /// </summary>
    private void OnBreathAnim(object sender, EventArgs e)
    {
        if (inBreath)
            BreathAnimStart();
        else
            ResetBreathAnim();
    }

    private void PrepareBreathEvents()
    {
        // Subscribes only when both images exist, so if either image is missing the breath does
        // not repeat.
        if (leftImageScale != null && rightImageScale != null)
        {
            leftImageScale.OnScaleFinish += OnBreathAnim;
            rightImageScale.OnScaleFinish += OnBreathAnim;
        }
    }

    private void ResetBreathAnim()
    {
        if (leftImageScale != null && rightImageScale != null)
        {
            leftImageScale.OnScaleFinish -= OnBreathAnim;
            rightImageScale.OnScaleFinish -= OnBreathAnim;
        }
    }

    private void BreathAnimStart()
    {
        // Integer Range(0, 100) returns 0 to 99, so timeFx spans 0 to 0.495 s; for example, 37
        // gives 0.185. Both images share the value and stay in step.
        float timeFx = UnityEngine.Random.Range(0, 100) / 200.0f;
        StartBreathScale(leftImageScale, timeFx);
        StartBreathScale(rightImageScale, timeFx);
    }

    /// <summary>
    /// Resets the effect and sets the scale to 1, then passes the scales 1, 1.4 and 1 (z fixed at
    /// 1) with the times timeFx, 1 and 1. With BreathEnable off, every scale becomes 1, so the
    /// sequence keeps its timing but shows no growth.
    /// </summary>
    private void StartBreathScale(ScaleControlEffect scfx, float timeFx)
    {
        if (scfx != null)
        {
            scfx.Reset();
            scfx.transform.localScale = Vector3.one;

            var lvSc = new List<Vector3>()
            {
                Vector3.one,
                new Vector3(1.4f, 1.4f, 1f),
                Vector3.one
            };

            var lfSc = new List<float>()
            {
                timeFx,
                1f,
                1f
            };

            if (!formManager.BreathEnable)
            {
                for (int i = 0; i < lvSc.Count; i++)
                {
                    lvSc[i] = Vector3.one;
                }
            }

            scfx.Scale(lvSc, lfSc);
        }
    }

    #endregion

    #region Support

    #region Controls

    /// <summary>
    /// Each control is looked up by name, and its field stays null if the control is absent; later
    /// code checks for null on the scale images and DragonText. ColorHolder must exist because
    /// GenerateColors uses it. OnUpdate is hooked last, after the avatar exists.
    /// </summary>
    public void InitControls()
    {
        var control = RootControl.Find("SaveButton");

        if (control != null)
        {
            saveButton = control.GetComponent<Button>();
            saveButton.onClick.AddListener(SaveButtonClick);
        }

        control = RootControl.Find("LeftButton");
        if (control != null)
        {
            leftButton = control.GetComponent<Button>();
            leftButton.onClick.AddListener(OnLeftClick);
        }

        control = RootControl.Find("RightButton");
        if (control != null)
        {
            rightButton = control.GetComponent<Button>();
            rightButton.onClick.AddListener(OnRightClick);
        }

        control = RootControl.Find("RightImage");
        if (control != null)
        {
            rightImageScale = control.GetComponent<ScaleControlEffect>();
        }

        control = RootControl.Find("LeftImage");
        if (control != null)
        {
            leftImageScale = control.GetComponent<ScaleControlEffect>();
        }

        control = RootControl.Find("DragonText");
        if (control != null)
        {
            DragonText = control.GetComponent<TextMeshProUGUI>();
        }

        avatarHolder = RootControl.Find("ColorHolder");

        GenerateColors();

        RootGuiControl.OnUpdate += OnUpdate;
    }

    #endregion

    #endregion
}
