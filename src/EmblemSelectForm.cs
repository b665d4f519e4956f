/*
 * Runs a lobby form where the player picks one of 20 emblem indices, stores it in
 * PlayerData.shield and sends it to the server. Init finds the buttons and scale images, builds
 * one AvatarFrame in EmblemHolder and hooks OnUpdate to the root control's update event. Show
 * starts a short demo; once TIMEOUT_WAVE seconds pass, OnUpdate enables the frame, jumps to a
 * random emblem and starts the breath scale loop on the arrow images. Arrow clicks step shieldId
 * with wrap-around and stop that loop; the save button stores the choice and raises OnSaveName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class EmblemSelectForm : GuiForm
{
    #region Variables

    #region Const

    private const float TIMEOUT_WAVE = 0.15f;
    private const float TIMEOUT_BREATH = 3.0f;
    /// <summary>
    /// Number of emblems; random picks and wrap-around clicks keep shieldId between 0 and 19.
    /// </summary>
    private const int AVA_COUNT = 20;

    #endregion
    
    #region GUI Controls

    private GuiControl avatarHolder;
    private InputField inputNameField;
    private Button saveButton;
    private Button leftButton;
    private Button rightButton;
    private ScaleControlEffect leftImageScale;
    private ScaleControlEffect rightImageScale;
    private TMPro.TextMeshProUGUI backText;

    #endregion

    /// <summary>
    /// True from PlayDemo until OnUpdate ends the demo; PlayBreath is skipped while it is set.
    /// </summary>
    private bool inDemo;
    /// <summary>
    /// Current emblem index, used as the avatar data name and copied to PlayerData.shield on save.
    /// </summary>
    private int shieldId;

    private AvatarFrame avatar;

    /* Animation */
    private float lastTime;
    /// <summary>
    /// While true, each finished arrow scale restarts the breath; once cleared, the next finish
    /// unsubscribes.
    /// </summary>
    private bool inBreath;

    #endregion
    
    #region Constructors & Destructor

    public EmblemSelectForm(FormManager formManager, LocalizationManager localizationManager) : base(formManager, localizationManager)
    {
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
        get { return FormType.EmblemForm; }
    }

    public override string PrefabName
    {
        get { return "EmblemSelectForm"; }
    }

    #endregion

    #region Public

    /// <summary>
    /// Show needs InitControls to have run, since PlayDemo uses the avatar frame built there.
    /// </summary>
    public override void Init(UnityEngine.GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if (Root == null || RootControl == null)
        {
            return;
        }
        
        InitControls();
    }

    #endregion

    #region Actions

    /// <summary>
    /// PlayerData.shield is set before the command is built, so the message carries the new value;
    /// the last argument is the integer 0. OnSaveName listeners run after the send.
    /// </summary>
    private void SaveButtonClick()
    {
        PlayerData.shield = shieldId;
        ClientTransportManager.Instance.Transport.SendCommand("savePlayerData",
            new object[] { PlayerData.playerName, PlayerData.avatarId, PlayerData.shield.ToString(), 0 });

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

    /// <summary>
    /// Collapses the frame, enters the demo and stamps lastTime so that OnUpdate waits TIMEOUT_WAVE
    /// seconds of fixed time.
    /// </summary>
    public void PlayDemo()
    {
        avatar.FullMode(false);
        inDemo = true;
        shieldId++;
        lastTime = Time.fixedTime;
    }

    /// <summary>
    /// Runs on every root control update. Example: shieldId 0 becomes 1 in PlayDemo, so the first
    /// tick more than 0.15 s later takes the else branch, which ends the demo, enables the frame
    /// and picks a random emblem.
    /// </summary>
    private void OnUpdate(object sender, EventArgs e)
    {
        if (inDemo && Time.fixedTime - lastTime > TIMEOUT_WAVE)
        {
            if (shieldId < 1)
            {
                if (UpdatePicture())
                {
                    avatar.FullMode(false);
                }

                lastTime = Time.fixedTime;
                shieldId ++;
            }
            else
            {
                inDemo = false;
                avatar.Enable();
                PrepareToSelect();
            }
        }
    }

    #region Select Emblem by user

    /// <summary>
    /// The random emblem is set first; PlayBreath then sees inDemo already cleared.
    /// </summary>
    private void PrepareToSelect()
    {
        GenerateRandomAvatar();
        PlayBreath();
    }

    #endregion

    #endregion

    #region Generate shield

    /// <summary>
    /// Creates the single emblem frame under avatarHolder, which must exist; it stays disabled
    /// until the demo ends.
    /// </summary>
    private void GenerateAvatars()
    {
        
        var name = shieldId.ToString();
        
        var avaData = new AvatarFrameData(name, -1, -1, string.Empty, string.Empty);

        var itemFrame = new AvatarFrame(formManager, localizationManager);
        itemFrame.SetItemFrame(avatarHolder.gameObject.transform);
        itemFrame.Data = avaData;
        itemFrame.AvaType = AvatarType.Emblem;
        itemFrame.Disable();

        avatar = itemFrame;
    }

    #endregion

    #region Select Emblem

    private void GenerateRandomAvatar()
    {
        // A new generator is created on each call; Next(AVA_COUNT) yields 0 to 19.
        var rnd = new System.Random();

        var avaId = rnd.Next(AVA_COUNT);
        SetAvatarIndex(avaId);
    }

    /// <summary>
    /// Stores val without a range check, so callers must keep it within 0 to AVA_COUNT - 1, then
    /// refreshes the frame.
    /// </summary>
    public void SetAvatarIndex(int val, bool useAnimation = false)
    {
        shieldId = val;
        UpdatePicture();
    }

    /// <summary>
    /// Returns true only when a frame exists to receive the new data.
    /// </summary>
    private bool UpdatePicture()
    {
        bool fullMode = false;
        
        if (avatar != null)
        {
            avatar.Data = new AvatarFrameData(shieldId.ToString(), -1, -1, string.Empty, string.Empty);
            fullMode = true;
        }
        
        return fullMode;
    }

    /// <summary>
    /// Steps back one emblem, wrapping 0 to 19, stops the breath loop and plays the left image's
    /// default scale.
    /// </summary>
    private void OnLeftClick()
    {
        formManager.PlaySound("tutorial_list_flag");
        var tmpId = shieldId;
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
    /// Steps forward one emblem, wrapping 19 to 0, stops the breath loop and plays the right
    /// image's default scale.
    /// </summary>
    private void OnRightClick()
    {
        formManager.PlaySound("tutorial_list_flag");
        var tmpId = shieldId;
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
    /// Each call subscribes the finish handlers again, so repeated calls without a ResetBreathAnim
    /// stack subscriptions.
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
    /// Called when an arrow image finishes scaling: it continues the loop while inBreath holds and
    /// otherwise unsubscribes.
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
        // Subscribes only when both images exist, so a missing image leaves the breath playing
        // once.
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
        // Random.Range(0, 100) returns 0 to 99, giving a shared delay of 0 to 0.495 s; for
        // example, 50 gives 0.25.
        float timeFx = UnityEngine.Random.Range(0, 100) / 200.0f;
        StartBreathScale(leftImageScale, timeFx);
        StartBreathScale(rightImageScale, timeFx);
    }

    /// <summary>
    /// Resets the effect and sets the scale to 1, then passes the scales 1, 1.4 and 1 with the
    /// times timeFx, 1 and 1. With BreathEnable off, every scale is 1, so the timing runs without
    /// visible growth.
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
    /// Missing controls leave their fields null; the scale images are checked before use. OnUpdate
    /// is hooked only after GenerateAvatars has created the frame.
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

        avatarHolder = RootControl.Find("EmblemHolder");

        GenerateAvatars();

        RootGuiControl.OnUpdate += OnUpdate;
    }
    
    #endregion

    #endregion
}
