using UnityEngine;

/// <summary>
/// One building of an island: the object named after its type, holding one child model per level
/// ("bank_0" .. "bank_5"), of which the one for Data.level is shown. Its Animator plays the hit,
/// destruction and build animations; the smoke of a broken building is kept here. An island without
/// the object still gets a Building, with a null root.
/// </summary>
class Building
{
    private const int MAX_LEVEL = 5;
    private const string ATTACK_HOLDER_NAME = "attack_holder";

    private Transform root;
    private IPathBuilder pathBuilder;
    private BuildingType type;
    private BuildingData data;
    private Animator animator;
    private Transform attackHolder;

    public SmokeFxBehaviour SmokeFx { get; private set; }

    public Building(Transform root, IPathBuilder pathBuilder, BuildingType type)
    {
        this.root = root;
        this.pathBuilder = pathBuilder;
        this.type = type;

        if (root != null)
        {
            animator = root.GetComponent<Animator>();
            attackHolder = Utils3D.FindTransformByName(root, ATTACK_HOLDER_NAME);
        }
    }

    public BuildingData Data
    {
        get { return data; }
        set
        {
            data = value;
            ShowLevel(data.level);
        }
    }

    /// <summary>
    /// A hit: the building shakes; the island shows the damage with decals and smoke.
    /// </summary>
    public void Attack()
    {
        SetTrigger("attack");
    }

    /// <summary>
    /// The building collapses and only the empty lot (level 0) is left.
    /// </summary>
    public void Destroy()
    {
        SetTrigger("destroy");
        ShowLevel(0);
    }

    public void DestroyInstant()
    {
        ShowLevel(0);
    }

    public void BuildingHideAnimation()
    {
        SetTrigger("hide");
    }

    public void BuildingShowAnimation()
    {
        SetTrigger("show");
    }

    /// <summary>
    /// Where the attack button of the building stands: its attack holder, or the building itself.
    /// </summary>
    public Transform GetAttackHolder(BuildingType buildingType)
    {
        return attackHolder != null ? attackHolder : root;
    }

    public Vector3 GetPosition()
    {
        return root != null ? root.position : Vector3.zero;
    }

    /// <summary>
    /// Puts the given smoke on the building; null replays the smoke it already has.
    /// </summary>
    public void StartSmokeAnimation(SmokeFxBehaviour smoke)
    {
        if (smoke == null)
        {
            if (SmokeFx != null)
            {
                SmokeFx.Play();
            }
            return;
        }

        SmokeFx = smoke;
        if (root != null)
        {
            SmokeFx.SetParent(root);
            SmokeFx.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Stops the smoke. When the island is disposed the smoke first goes back to its first parent,
    /// so it is not destroyed with the island and can be pooled again.
    /// </summary>
    public void StopSmokeAnimation(bool dispose)
    {
        if (SmokeFx == null)
        {
            return;
        }

        if (dispose && SmokeFx.originalParent != null)
        {
            SmokeFx.SetParent(SmokeFx.originalParent);
        }

        SmokeFx.Stop();
        SmokeFx = null;
    }

    private void ShowLevel(int level)
    {
        if (root == null)
        {
            return;
        }

        for (int i = 0; i <= MAX_LEVEL; i++)
        {
            Transform model = Utils3D.FindTransformByName(root, pathBuilder.GetBuildingUniq(0, type, i, false));
            if (model != null)
            {
                model.gameObject.SetActive(i == level);
            }
        }
    }

    private void SetTrigger(string name)
    {
        if (animator != null)
        {
            animator.SetTrigger(name);
        }
    }
}
