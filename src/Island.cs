/*
 * Wraps one island scene object. The constructor finds a Building for each building type that
 * pathBuilder can name, the decal texture slots on the island mesh material, and the holder
 * transforms used as anchors. Assigning Data pushes per-type building data into those Buildings,
 * starts or stops damage smoke, and moves each decal's texture offset to an intact or broken look
 * taken from IslandCollection. Attack, Destroy and DestroyInstant do the same for one building as
 * events happen, while queries such as HaveBuilding and IsBroken read the building data back. The
 * emblem ("gerb") effect is created lazily through fxManager and follows PlayerData.shield, and
 * Dispose stops smoke and the emblem.
 */
using UnityEngine;
using System.Collections.Generic;


class Island
{
    private IslandData data;
    public Transform Root;
    /// <summary>
    /// Holds only the types for which pathBuilder returned a non-empty name, which is why every
    /// per-type method checks ContainsKey first and returns null, Vector3.zero or false for any
    /// other type.
    /// </summary>
    private Dictionary<BuildingType, Building> buildingList = new Dictionary<BuildingType, Building>();
    private Transform stealButtonHolder;
    private Transform avatarHolder;
    private Transform starHolder;
    public Transform vikingHolder;
    private Material islandMainMeshMaterial;
    /// <summary>
    /// Maps building types to shader texture property names; Zappelin has no entry, so its decal
    /// offset is never changed by any method here.
    /// </summary>
    private Dictionary<BuildingType, string> attackedTextureNames = new Dictionary<BuildingType, string>();
    private FadeSpriteEffect fadeEffect;
    private ScaleControlEffect scaleEffect;
    /// <summary>
    /// Starts at -1 so the first UpdateGerb call with a live emblem applies the image whenever
    /// PlayerData.shield is not -1.
    /// </summary>
    private int shieldId = -1;
    private EmblemFxBehaviur behaviorGerb;
    private IPathBuilder pathBuilder;
    private FxManager fxManager;
    private bool _isVisibleGerb;
    
    public Island(Transform islandObject, IPathBuilder pathBuilder, FxManager fxManager)
    {
        Root = islandObject;
        this.pathBuilder = pathBuilder;
        this.fxManager = fxManager;
        // Runs after pathBuilder is assigned, because AddObject asks it for each building's object
        // name.
        ReadObjects();
    }
    
    /// <summary>
    /// Setting null calls ResetData, which does nothing, so buildings keep their last data, smoke
    /// and decals.
    /// </summary>
    public IslandData  Data
    {
        get { return data; }
        set {
            data = value;
            if (data == null) {
                ResetData();
            } else {
                SetData();
            }
        }
    }
    
    private void ResetData()
    {
        
    }
    
    /// <summary>
    /// Types with no BuildingData in the new data are left as they were. Example: Bank broken at
    /// level 2 gets a smoke effect if it has none and its decal offset moves to "_DecalTex2" from
    /// GetMeshPosition(id, Bank, true); a broken building at level 0 has its smoke stopped instead.
    /// </summary>
    private void SetData()
    {
        foreach (BuildingType type in buildingList.Keys) {
            BuildingData buildingdata = data.GetBuilding(type);
            
            if (buildingdata != null) {
            Building building = buildingList[type];
            building.Data = buildingdata;
                if (buildingdata.broken && buildingdata.level > 0)
                {
                    // Skips creating an effect when smoke already runs, so re-applying the same
                    // data does not stack smoke effects.
                    if (building.SmokeFx == null)
                        building.StartSmokeAnimation(fxManager.CreateEffect("damage_smoke", Vector3.zero) as SmokeFxBehaviour);
                }
                else
                {
                    building.StopSmokeAnimation(false);
                }
                
            if (islandMainMeshMaterial!= null 
                && attackedTextureNames.ContainsKey(type)) {
                islandMainMeshMaterial.SetTextureOffset(attackedTextureNames[type], 
                    IslandCollection.Instance.GetMeshPosition(data.Id, type, buildingdata.broken ));
            }
            }   
        }
    }
    
    /// <summary>
    /// The offset is looked up with the stored data.Id, so Data must be non-null before this is
    /// called.
    /// </summary>
    public void RefreshBuildingDecal(int islandId, BuildingType buildingType, bool isBroken) {
            if(islandMainMeshMaterial!= null 
                && attackedTextureNames.ContainsKey(buildingType)){
           islandMainMeshMaterial.SetTextureOffset(attackedTextureNames[buildingType], 
                IslandCollection.Instance.GetMeshPosition(data.Id, buildingType, isBroken ));
            }
   }
    
    /// <summary>
    /// Uses Dictionary.Add, so a second call on the same instance throws ArgumentException on the
    /// duplicate keys.
    /// </summary>
    public void ReadObjects()
    {
        AddObject(BuildingType.Kingdom);
        AddObject(BuildingType.Zappelin);
        AddObject(BuildingType.Bank);
        AddObject(BuildingType.Spin);
        AddObject(BuildingType.Gun);
        attackedTextureNames.Add(BuildingType.Kingdom, "_DecalTex1");
        attackedTextureNames.Add(BuildingType.Bank, "_DecalTex2");
        attackedTextureNames.Add(BuildingType.Gun, "_DecalTex3");
        attackedTextureNames.Add(BuildingType.Spin, "_DecalTex4");
        
        Transform islandMainMesh = Utils3D.FindTransformByName(Root, "island_mesh");
        
        if (islandMainMesh != null) {
            // Reading Renderer.material gives this renderer its own material instance, so the
            // offsets set later change only this island.
            MeshRenderer meshRend = islandMainMesh.gameObject.GetComponent<MeshRenderer>();
            if (meshRend != null)
                islandMainMeshMaterial = meshRend.material;
            else {
                // Falls back to a SkinnedMeshRenderer; the island_mesh object is expected to carry
                // one of the two renderers.
                SkinnedMeshRenderer skinnedMeshRend = islandMainMesh.gameObject.GetComponent<SkinnedMeshRenderer>();
                islandMainMeshMaterial =  skinnedMeshRend.material;
            }       
        }
        
        stealButtonHolder = Utils3D.FindTransformByName(Root, "steal_button_holder");
        avatarHolder = Utils3D.FindTransformByName(Root, "avatar_holder");
        starHolder = Utils3D.FindTransformByName(Root, "star_holder");
        vikingHolder = Utils3D.FindTransformByName(Root, "viking_holder");
    }
    
    private void AddObject(BuildingType buildingType)
    {
        string objectName = pathBuilder.GetBuildingName(buildingType);
        
        if (string.IsNullOrEmpty(objectName))
            return;
        // The Building is created even if the transform is not found and the lookup returns null.
        Transform tempTransform = Utils3D.FindTransformByName(Root, objectName);
        Building building = new Building(tempTransform, pathBuilder, buildingType);
        buildingList.Add(buildingType, building);
    }
    
    public Transform GetAttackHolder (BuildingType buildingType)
    {
        // Delegates to the Building and passes the type along.
        if (buildingList.ContainsKey(buildingType))     
            return buildingList[buildingType].GetAttackHolder(buildingType);
        return null;
    }
    
    public Transform GetAvatarHolder()
    {
        return avatarHolder;
    }
    
    public Transform GetStealHolder()
    {
        return stealButtonHolder;
    }
    
    public Transform GetStarHolder()
    {
        return starHolder;
    }
    
    public void BuildingShowAnimation(BuildingType buildingType)
    {
        if (buildingList.ContainsKey(buildingType)){
            buildingList[buildingType].BuildingShowAnimation();
        }
    }
    
    public void BuildingHideAnimation(BuildingType buildingType)
    {
        if (buildingList.ContainsKey(buildingType)) 
            buildingList[buildingType].BuildingHideAnimation();
    }
    
    public void SetBuilding(BuildingData buildingData)
    {
        if (buildingList.ContainsKey(buildingData.type)) {        
            buildingList[buildingData.type].Data = buildingData;
        }
    }
    
    public Vector3 GetBuildingPos(BuildingType buildingType)
    {
        if (buildingList.ContainsKey(buildingType)) 
            return buildingList[buildingType].GetPosition();
        
        // Vector3.zero means "no such building", which cannot be told apart from a building that
        // really sits at the origin.
        return Vector3.zero;
    }
    
    public bool HaveBuilding(BuildingType buildingType)
    {
        if (!buildingList.ContainsKey(buildingType))
            return false;
        // Level 0 counts as not built and any other level as built.
        var chk = buildingList[buildingType].Data.level == 0? false: true;
        return chk;
    }

    public bool IsBroken(BuildingType buildingType)
    {
        bool broken = false;
        if (buildingList.ContainsKey(buildingType))
            broken = buildingList[buildingType].Data.broken;
        
        return broken;
    }
    
    public bool IsBuildable(BuildingType buildingType)
    {
        bool buildable = false;
        
        if (buildingList.ContainsKey(buildingType))
            buildable = buildingList[buildingType].Data.level < 5;
        
        return buildable;
    }
    
    public bool NeedRepair {
        get
        {
            // Walks every enum value; types without a Building give false from IsBroken, so only
            // registered buildings can make this true.
            foreach (BuildingType type in BuildingType.GetValues(typeof(BuildingType)))
            {
                if (IsBroken(type))
                    return true;
            }
            return false;
        }
    }
    
    public bool NeedBuild {
        get
        {
            foreach (BuildingType type in BuildingType.GetValues(typeof(BuildingType)))
            {
                if (IsBuildable(type))
                    return true;
            }
            return false;
        }
    }
    
    public void Attack(BuildingType buildingType)
    {
        if (buildingList.ContainsKey(buildingType))
        {
            var building = buildingList[buildingType];
            building.Attack();
            // If smoke already runs, passing null reuses it; otherwise a new effect is created at
            // the building's position rather than at the origin as SetData does.
            if (building.SmokeFx != null)
            {
                building.StartSmokeAnimation(null);
            }
            else
            {
                building.StartSmokeAnimation(fxManager.CreateEffect("damage_smoke", 
                                                                    GetBuildingPos(buildingType)) as SmokeFxBehaviour);
            }
            
            if (islandMainMeshMaterial != null && attackedTextureNames.ContainsKey(buildingType))
            {
                // Moves the decal to its broken look right away, without waiting for new data.
                islandMainMeshMaterial.SetTextureOffset(attackedTextureNames[buildingType], 
                                                        IslandCollection.Instance.GetMeshPosition(data.Id, buildingType, true));
            }
        }
    }
    
    public void Destroy(BuildingType buildingType)
    {
        if (buildingList.ContainsKey(buildingType))
        {
            var building = buildingList[buildingType];
            // Smoke is stopped after the destroy animation starts, and the decal is still set to
            // broken.
            building.Destroy();
            building.StopSmokeAnimation(false);
            if (islandMainMeshMaterial != null && attackedTextureNames.ContainsKey(buildingType))
            {
                islandMainMeshMaterial.SetTextureOffset(attackedTextureNames[buildingType], 
                                                        IslandCollection.Instance.GetMeshPosition(data.Id, buildingType, true));
            }
        }
    }
    
    public void DestroyInstant(BuildingType buildingType)
    {
        if (buildingList.ContainsKey(buildingType))
        {
            var building = buildingList[buildingType];
            // Same steps as Destroy, calling the Building's instant variant instead.
            building.DestroyInstant();
            building.StopSmokeAnimation(false);
            if (islandMainMeshMaterial != null && attackedTextureNames.ContainsKey(buildingType))
            {
                islandMainMeshMaterial.SetTextureOffset(attackedTextureNames[buildingType], 
                                                        IslandCollection.Instance.GetMeshPosition(data.Id, buildingType, true));
            }
        }
    }

    public void RemoveIslandMesh(BuildingType buildingType)
    {
        if (buildingList.ContainsKey(buildingType))
        {
            if (islandMainMeshMaterial != null && attackedTextureNames.ContainsKey(buildingType))
            {
                // Sets the offset to (1,1) directly instead of asking IslandCollection, and needs
                // no Data.
                islandMainMeshMaterial.SetTextureOffset(attackedTextureNames[buildingType], Vector2.one);
            }
        }   
    }
    
    public Transform GetRoot()
    {
        return Root;
    }
    
    /// <summary>
    /// Reactivates an existing emblem instead of creating another one. If Root has no "gerb" child,
    /// nothing is created and VisibleGerb stays true without an emblem.
    /// </summary>
    void ShowGerb()
    {
        if (behaviorGerb != null) {
            behaviorGerb.gameObject.SetActive(true);
            UpdateGerb();
            return;
        }

        var gerb = Utils3D.FindTransformByName(Root, "gerb");
        if (gerb != null) {
            behaviorGerb = fxManager.CreateEffect("gerbPref",Vector3.zero) as EmblemFxBehaviur;
            // Parenting to the "gerb" transform places the effect there; it was created at
            // Vector3.zero.
            behaviorGerb.SetParent(gerb);
            behaviorGerb.Reset();
            UpdateGerb();
        }
    }
    
    void HideGerb()
    {
        if (behaviorGerb != null)
        behaviorGerb.gameObject.SetActive(false);
    }
    
    void StopGerb()
    {
        if (behaviorGerb != null) {
            // Clearing the reference afterwards means the next ShowGerb builds a new emblem
            // instead of reactivating this one.
            behaviorGerb.StopEmblem();
        }
        behaviorGerb = null;
    }
    
    public void UpdateGerb(){
        // Only touches the emblem when the player's shield id has changed since the last applied
        // image.
        if(behaviorGerb != null && shieldId != PlayerData.shield ){
            behaviorGerb.SetImage(PlayerData.shield);
            shieldId = PlayerData.shield;
        }
    }
    
    public bool VisibleGerb
    {
        get { return _isVisibleGerb; }
        // The value is stored before showing or hiding, so the getter reports the requested state
        // even when no emblem exists.
        set {
            _isVisibleGerb = value;
            if (_isVisibleGerb) {
                ShowGerb();
            }   
            else {
                HideGerb();
            }
        }
    }
    
    public void Dispose() {
        foreach (var building in buildingList.Values)
        {
            // Passes true here, unlike the false used in Destroy and SetData.
            building.StopSmokeAnimation(true);
        }
        
        StopGerb();
    }
}
