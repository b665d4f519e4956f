/*
 * Holds an island id, building sprites by name, and a material.
 */
using System.Collections.Generic;
using UnityEngine;

class IslandSprites
{
    public int IslandId { get; set; }
    public Dictionary<string, Sprite> Buildings = new Dictionary<string, Sprite>();
    public Material buildingMaterial;
}
