/*
 * Holds per-island building state parsed from a server hashtable, plus scene references for a PVP
 * island. IslandData.Read fills a fixed array of five BuildingData entries, indexed by
 * BuildingType. It reads them from the broken flags, levels and optional price lists in the
 * hashtable. The query methods then scan that array, so Read must run before any of them.
 * PVPIsland wraps a scene Transform, finds its holder children by name and makes sure it has an
 * AudioSource when constructed.
 */
using UnityEngine;
using System.Collections;

#region WorkTlayerData

class IslandData
{
    private const string _PARAM_BROKEN = "broken";
    private const string _PARAM_LEVELS = "levels";
    private const string _PARAM_ID = "id";
    private const string _PARAM_PRICES = "prices";
    private const string _PARAM_KOEF_REP = "repairKoefficient";

    public int Id = 0;
    public object CustomData;
    public IslandType islandType = IslandType.None;
    /// <summary>
    /// Slots start null and are only created by Read; the query methods dereference every slot, so
    /// calling them before Read throws a NullReferenceException.
    /// </summary>
    private BuildingData[] Buildings = new BuildingData[5];

    public IslandData() { }

    /// <summary>
    /// Indexes by the enum's integer value, so a value outside 0 to 4 throws; returns null for a
    /// slot Read has not filled yet.
    /// </summary>
    public BuildingData GetBuilding(BuildingType type)
    {
        return Buildings[(int)type];
    }

    public bool HasBrokenBuildings()
    {
        bool broken = false;

        // The loop condition stops at the first broken building, so the result is true as soon as
        // one is found.
        for (int i = 0; i < Buildings.Length && !broken; ++i)
        {
            broken = Buildings[i].broken;
        }

        return broken;
    }

    public bool HasBuildingToRepair()
    {
        bool Found = false;

        for (int i = 0; i < Buildings.Length && !Found; ++i)
        {
            // A building counts for repair only when it is broken and already has a level above
            // zero.
            Found = (Buildings[i].broken == true && Buildings[i].level > 0);
        }

        return Found;
    }

    public bool HasBuildingToBuild()
    {
        bool Found = false;

        for (int i = 0; i < Buildings.Length && !Found; ++i)
        {
            // Requires both broken and a level under 5, so an unbroken building below level 5 does
            // not count here.
            Found = (Buildings[i].broken == true && Buildings[i].level < 5);
        }

        return Found;
    }

    public bool IsIslandReady()
    {
        for (int i = 0; i < Buildings.Length; ++i )
        {
            // Ready only when every building is unbroken and at level 5 or higher; the first one
            // that fails returns false.
            if (Buildings[i].broken == true || Buildings[i].level < 5)
            {
                return false;
            }
        }
        return true;
    }

    public BuildingData[] GetAllBuildings()
    {
        // Returns the internal array itself, so callers that change its elements change this
        // island's state.
        return Buildings;
    }

    public void Read(System.Collections.Hashtable htIsland)
    {
        string Broke = string.Empty;
        Broke = htIsland.TryGet(_PARAM_BROKEN, Broke);
    
        // The flag and level strings become int arrays read by index 0 to 4 below; a missing key
        // sends the empty-string default into the conversion.
        int[] Broken = ConvertUtilsDrag.ConvertToArray(Broke);

        string Levs = string.Empty;
        Levs = htIsland.TryGet(_PARAM_LEVELS, Levs);

        int[] Levels = ConvertUtilsDrag.ConvertToArray(Levs);

        Id = htIsland.TryGet(_PARAM_ID, -1);

        for (int i = 0; i < 5; ++i )
        {
            BuildingType type = (BuildingType)i;

            // Existing BuildingData objects are updated in place, so references obtained earlier
            // through GetBuilding see the new values.
            BuildingData data = GetBuilding(type);

            if (data == null)
            {
                data = new BuildingData();
            }

            data.Id = Id;
            // Only a flag of exactly 1 means broken; any other value means intact.
            data.broken = Broken[i] == 1;
            data.type = type;
            data.level = Levels[i];
            Buildings[(int)data.type] = data;
        }

        if (htIsland.Contains(_PARAM_PRICES))
        {
            System.Collections.Hashtable pricesHt = htIsland[_PARAM_PRICES] as System.Collections.Hashtable;

            // A prices value that is not a Hashtable ends Read here, leaving earlier prices and
            // coefficients unchanged.
            if (pricesHt == null) return;

            float repairKoef = 0;

            if (pricesHt.Contains(_PARAM_KOEF_REP))
            {
                // Stays 0 when the key is missing or its value does not parse as a float.
                float.TryParse(pricesHt[_PARAM_KOEF_REP].ToString(), out repairKoef);
            }


            for (int i = 0; i < Buildings.Length; ++i)
            {
                // Price lists are keyed by the building index as a string, "0" to "4".
                string buld = i.ToString();

                int[] converted = null;

                if (pricesHt.Contains(buld))
                {
                    System.Collections.ArrayList vals = pricesHt[buld] as System.Collections.ArrayList;

                    if (vals == null) continue;

                    converted = new int[vals.Count];

                    for (int k = 0; k < vals.Count; ++k)
                    {
                        int intRes = 0;

                        // Entries that fail to parse stay 0 instead of being skipped, so each
                        // position in the array keeps its meaning.
                        if (int.TryParse(vals[k].ToString(), out intRes))
                        {
                            converted[k] = intRes;
                        }
                    }
                }


                // A missing key stores null prices; a non-list value was skipped above and keeps
                // its old prices. The coefficient becomes a fraction, e.g. 25 gives 0.25.
                Buildings[i].prices = converted;
                Buildings[i].repairCoef = repairKoef / 100f;
            }
        }
    }
}
#endregion

#region PVP

class PVPIsland
{
    public Transform Root;
    Animator safeAnimator;
    AudioSource audioSource;
    public bool IsSafeOpen = false;
    IPathBuilder pathBuilder;
    public event System.EventHandler OnChestClick;
    public event System.EventHandler OnSafeClick;
    FxManager fxManager;

    public Transform VikingHolder;
    public Transform EnemyVikingHolder;

    public Transform GerbHolder;
    public Transform EnemyGerbHolder;
    
    public PVPIsland(Transform islandObject, IPathBuilder pathBuilder, FxManager fxManager)
    {
        Root = islandObject;
        this.pathBuilder = pathBuilder;
        this.fxManager = fxManager;
        // Child objects are resolved during construction, so the holder fields are already looked
        // up when the constructor returns.
        ReadObjects();
    }

    private void ResetData()
    {
    }

    public void ReadObjects()
    {
        // Reuses an existing AudioSource or adds one, so repeated ReadObjects calls do not stack
        // components.
        audioSource = Root.gameObject.GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = Root.gameObject.AddComponent<AudioSource>();
        }

        VikingHolder = Utils3D.FindTransformByName(Root, "viking_holder");
        EnemyVikingHolder = Utils3D.FindTransformByName(Root, "enemy_viking_holder");

        GerbHolder = Utils3D.FindTransformByName(Root, "gerb_holder");
        EnemyGerbHolder = Utils3D.FindTransformByName(Root, "enemy_gerb_holder");
    }

    public Transform GetRoot()
    {
        return Root;
    }

    public void Dispose()
    {
        // Only the root reference is cleared; the audio source and holder references stay set.
        Root = null;
    }
}
#endregion
