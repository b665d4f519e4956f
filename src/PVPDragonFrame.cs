/*
 * Displays one dragon in a PVP battle scene, either the player's or the enemy's, facing the
 * opponent. SetIcon loads the dragon sprite and mirrors the view by side. SetState drives the root
 * Animator through named triggers, and animation events from the prefab are forwarded to
 * OnAnimEvent subscribers. ShowPrizeAnimation pops up an info panel with an attack or defence icon
 * in two phases: a scale-up with an upward move, then, when that finishes, a shrink, fade and
 * further move. OnPrizeFinishEvent then reports whether it was an attack, and ResetPrizeAnimation
 * puts the panel back for reuse.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

internal class PVPDragonFrame : GuiFrame
{
  private const float MIN_TITLE_CURVE_LENGHT = 4f;
  private const float MIN_CURVE_SCALE = 2f;
  private const float MAX_CURVE_SCALE = 7f;
  private GuiControl mirrorGui;
  private GuiControl ContentPanel;
  private Image dragonImage;
  private Animator animator;
  public ScaleControlEffect ScaleEffect;
  public MoveControlEffect MoveEffect;
  private ScaleControlEffect infoScaleEffect;
  private MoveControlEffect infoMoveEffect;
  private FadeSpriteEffect infoFadeEffect;
  private GuiControl infoPanelGui;
  private TextMeshProUGUI prizeText;
  private Image attackIcon;
  private Image defenceIcon;
  private AnimationEventManager eventManager;
  public bool EnemyDragon;
  public Dragon.Element Element;
  /// <summary>
  /// Maps each animator state to the trigger of the same name; SetState relies on every state it
  /// receives being a key here.
  /// </summary>
  private Dictionary<PVPDragonState, string> triggerNames;
  /// <summary>
  /// Kept between the two prize phases so the finish event can report which icon was shown.
  /// </summary>
  private bool IsAttack;

  public PVPDragonFrame(FormManager formManager, LocalizationManager localizationManager, bool enemyDragon)
    : base(formManager, localizationManager)
  {
    Dictionary<PVPDragonState, string> dictionary = new Dictionary<PVPDragonState, string>();
    dictionary.Add(PVPDragonState.Show, "Show");
    dictionary.Add(PVPDragonState.IdleLeft, "IdleLeft");
    dictionary.Add(PVPDragonState.IdleRight, "IdleRight");
    dictionary.Add(PVPDragonState.FightLeft, "FightLeft");
    dictionary.Add(PVPDragonState.FightRight, "FightRight");
    dictionary.Add(PVPDragonState.Win, "Win");
    dictionary.Add(PVPDragonState.Hide, "Hide");
    dictionary.Add(PVPDragonState.Default, "Default");
    dictionary.Add(PVPDragonState.Death, "Death");
    triggerNames = dictionary;
    EnemyDragon = enemyDragon;
  }

  public event EventHandler OnAnimEvent;

  public event EventHandler OnPrizeFinishEvent;

  public override GuiSceneType Scene
  {
    get
    {
      return GuiSceneType.Lobby;
    }
  }

  public override string PrefabName
  {
    get
    {
      return "PVPDragonFrame";
    }
  }

  protected override void InitFormControls()
  {
    GuiControl control1 = RootControl.Find("Avatar");
    if (control1 != null)
    {
      dragonImage = control1.GetComponent<Image>();
      // The image starts hidden; SetIcon only sets its sprite and size.
      dragonImage.enabled = false;
    }
    mirrorGui = RootControl.Find("Mirror");
    ContentPanel = RootControl.Find("Content");
    animator = RootControl.GetComponent<Animator>();
    eventManager = RootControl.GetComponent<AnimationEventManager>();
    if (eventManager != null)
    {
      // Clearing listeners first makes this frame's handler the only subscriber on the component.
      eventManager.RemoveAllListeners();
      eventManager.AnimationEvent += new AnimationEventManager.AnimationEventHandler(onAnimationEvent);
    }
    ScaleEffect = RootControl.GetComponent<ScaleControlEffect>();
    MoveEffect = RootControl.GetComponent<MoveControlEffect>();
    infoPanelGui = RootControl.Find("InfoPanel");
    if (infoPanelGui != null)
    {
      infoScaleEffect = infoPanelGui.GetComponent<ScaleControlEffect>();
      infoMoveEffect = infoPanelGui.GetComponent<MoveControlEffect>();
      infoFadeEffect = infoPanelGui.GetComponent<FadeSpriteEffect>();
      GuiControl control2 = infoPanelGui.Find("PrizeText");
      if (control2 != null)
        prizeText = control2.GetComponent<TextMeshProUGUI>();
      GuiControl control3 = infoPanelGui.Find("AttackIcon");
      if (control3 != null)
        attackIcon = control3.GetComponent<Image>();
      GuiControl control4 = infoPanelGui.Find("DefenceIcon");
      if (control4 != null)
        defenceIcon = control4.GetComponent<Image>();
    }
    infoPanelGui.gameObject.SetActive(false);
  }

  public void SetIcon(Dragon.DragonData data)
  {
    if (dragonImage != null)
    {
      dragonImage.sprite = formManager.GetDragonPVPSprite(data.Element, data.Level);
      formManager.CorrectAlphaMaterial(dragonImage);
      dragonImage.SetNativeSize();
      RectTransform rectTransform = dragonImage.rectTransform;
      float width = rectTransform.rect.width;
      float height = rectTransform.rect.height;
      // When guiResHD is false, the native sprite size is doubled; for example, a 200 x 150 sprite
      // becomes 400 x 300.
      int scale = formManager.guiResHD ? 1 : 2;
      dragonImage.rectTransform.sizeDelta = new Vector2(width * scale, height * scale);
    }
    if (mirrorGui != null)
    {
      // Enemy dragons keep the normal scale and set the animator's IsRight flag; the player's
      // dragon is flipped on X with IsRight false.
      if (EnemyDragon)
      {
        mirrorGui.transform.localScale = Vector3.one;
        animator.SetBool("IsRight", true);
      }
      else
      {
        mirrorGui.transform.localScale = new Vector3(-1f, 1f, 1f);
        animator.SetBool("IsRight", false);
      }
    }
    Element = data.Element;
  }

  public void MoveToCenter(bool moveToCenter)
  {
    // Each side moves 150 units toward the middle: the enemy to -150 on X, the player's dragon to
    // +150. Passing false returns it to the origin.
    if (EnemyDragon)
    {
      if (moveToCenter)
      {
        RootControl.transform.localPosition = new Vector3(-150f, 0.0f, 0.0f);
      }
      else
      {
        RootControl.transform.localPosition = Vector3.zero;
      }
    }
    else
    {
      if (moveToCenter)
      {
        RootControl.transform.localPosition = new Vector3(150f, 0.0f, 0.0f);
        return;
      }
      RootControl.transform.localPosition = Vector3.zero;
    }
  }

  public void SetState(PVPDragonState state)
  {
    // Every other trigger is reset before the new one is set, so a trigger queued earlier cannot
    // fire after this state.
    using (Dictionary<PVPDragonState, string>.KeyCollection.Enumerator enumerator = triggerNames.Keys.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        PVPDragonState current = enumerator.Current;
        if (current != state)
          animator.ResetTrigger(triggerNames[current]);
      }
    }
    animator.SetTrigger(triggerNames[state]);
  }

  public Vector3 GetScreenPosition()
  {
    return Utils.GetScreenPosition(RootControl.Transform, Utils3D.FindUiCamera().transform);
  }

  public void SetScreenPosition(Vector3 pos)
  {
    RootControl.transform.localPosition = pos;
  }

  private void onAnimationEvent(int eventId)
  {
    if (OnAnimEvent == null)
      return;
    // The event id is boxed and passed as the sender, with empty arguments, so subscribers must
    // read it from the sender.
    OnAnimEvent(eventId, EventArgs.Empty);
  }

  public void ShowPrizeAnimation(bool isAttack)
  {
    IsAttack = isAttack;
    // The panel starts at zero scale and at its origin, so each run begins from the same point.
    infoScaleEffect.transform.localScale = Vector3.zero;
    infoMoveEffect.transform.localPosition = Vector3.zero;
    List<Vector3> scales = new List<Vector3>()
    {
      Vector3.one,
      new Vector3(1.5f, 1.5f, 1f)
    };
    // Paired by index with scales: normal size in 0.5 seconds, then 1.5 times in 1.5 seconds.
    List<float> times = new List<float>()
    {
      0.5f,
      1.5f
    };
    infoScaleEffect.Scale(scales, times);
    // OnScaleEffectFinish removes this handler itself, so the second phase's finish does not
    // re-enter it.
    infoScaleEffect.OnScaleFinish += new EventHandler(OnScaleEffectFinish);
    infoFadeEffect.AlphaShow(true, 0.3f);
    infoMoveEffect.Move(new Vector3(0.0f, 200f, 0.0f), 0.5f);
    infoPanelGui.gameObject.SetActive(true);
    if (isAttack)
    {
      attackIcon.gameObject.SetActive(true);
      defenceIcon.gameObject.SetActive(false);
    }
    else
    {
      attackIcon.gameObject.SetActive(false);
      defenceIcon.gameObject.SetActive(true);
    }
  }

  public void ResetPrizeAnimation()
  {
    // Unsubscribing here covers a reset made before the first phase finished.
    infoScaleEffect.OnScaleFinish -= new EventHandler(OnScaleEffectFinish);
    infoScaleEffect.Reset();
    infoFadeEffect.Reset();
    infoMoveEffect.Reset();
    infoPanelGui.gameObject.SetActive(false);
  }

  private void OnScaleEffectFinish(object sender, EventArgs e)
  {
    List<Vector3> scales = new List<Vector3>()
    {
      Vector3.zero
    };
    List<float> time = new List<float>()
    {
      0.5f
    };
    // Second phase: shrink to nothing and fade out over 0.5 seconds while moving to 400 on Y.
    infoScaleEffect.Scale(scales, time);
    infoScaleEffect.OnScaleFinish -= new EventHandler(OnScaleEffectFinish);
    infoFadeEffect.AlphaShow(false, 0.5f);
    infoMoveEffect.Move(new Vector3(0.0f, 400f, 0.0f), 0.5f);
    if (OnPrizeFinishEvent == null)
      return;
    // The attack flag is boxed as the sender.
    OnPrizeFinishEvent(IsAttack, EventArgs.Empty);
  }

  public override void Dispose()
  {
    if (Root != null)
    {
      // The root is deactivated and detached from its parent before base disposal.
      Root.SetActive(false);
      Root.transform.SetParent(null);
    }
    dragonImage = null;
    animator = null;
    base.Dispose();
  }
}
