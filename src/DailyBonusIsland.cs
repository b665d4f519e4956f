using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The daily bonus island: its three chests ("chest_bronze", "chest_silver", "chest_gold") and its
/// safe ("safe"), found by name under the island object. The safe's Animator shakes it while it can
/// be opened and plays its opening.
/// </summary>
class DailyBonusIsland
{
    private const string SAFE_NAME = "safe";
    private const string CHEST_NAME = "chest_";

    public Transform Root;
    public bool IsSafeOpen = false;

    private Transform safe;
    private Animator safeAnimator;
    private IPathBuilder pathBuilder;
    private FxManager fxManager;
    private bool colliderActive = true;
    private Dictionary<DailyBonusChestType, DailyBonusChest> chests = new Dictionary<DailyBonusChestType, DailyBonusChest>();

    public DailyBonusIsland(Transform islandObject, IPathBuilder pathBuilder, FxManager fxManager)
    {
        Root = islandObject;
        this.pathBuilder = pathBuilder;
        this.fxManager = fxManager;

        AddChest(DailyBonusChestType.Bronze);
        AddChest(DailyBonusChestType.Silver);
        AddChest(DailyBonusChestType.Gold);

        safe = Utils3D.FindTransformByName(Root, SAFE_NAME);
        if (safe != null)
        {
            safeAnimator = safe.GetComponent<Animator>();
        }
    }

    private void AddChest(DailyBonusChestType type)
    {
        Transform chest = Utils3D.FindTransformByName(Root, CHEST_NAME + type.ToString().ToLower());
        if (chest != null)
        {
            chests.Add(type, new DailyBonusChest(chest));
        }
    }

    public Transform GetRoot()
    {
        return Root;
    }

    /// <summary>
    /// Null for a chest the island does not have.
    /// </summary>
    public DailyBonusChest GetChest(DailyBonusChestType type)
    {
        DailyBonusChest chest;
        chests.TryGetValue(type, out chest);
        return chest;
    }

    public Vector3 GetSafePos()
    {
        return safe != null ? safe.position : Root.position;
    }

    public void OpenSafe()
    {
        SetSafeTrigger("open");
    }

    /// <summary>
    /// Closes the safe again for the next opening.
    /// </summary>
    public void ResetSafe()
    {
        IsSafeOpen = false;
        SetSafeTrigger("close");
    }

    public void SafeAnimateShake()
    {
        SetSafeTrigger("shake");
    }

    /// <summary>
    /// Whether taps on the island reach it.
    /// </summary>
    public void SetColliderActive(bool active)
    {
        colliderActive = active;
    }

    private void SetSafeTrigger(string name)
    {
        if (safeAnimator != null)
        {
            safeAnimator.SetTrigger(name);
        }
    }
}
