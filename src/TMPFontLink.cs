/*
 * Unity component holding a font name and material name.
 */
using UnityEngine;

public class TMPFontLink : MonoBehaviour
{
	public string fontName;
	public string materialName;
}
