/*
 * Holds a dragon's color type and its base, additional and horns colors. The constructor sets all
 * four, and each color field otherwise starts as white.
 */
using UnityEngine;

class DragonColorDescription
{
	public const uint DRAG_BASE_COLOR = 0xFFD2001E;
	public const uint DRAG_ADD_COLOR  = 0xFFE16100;
	public const uint DRAG_HORNS_COLOR = 0xFF432800;

	public DragonColorType ColorType;
	public Color           BaseColor = Color.white;
	public Color AdditionalColor = Color.white;
	public Color		   HornsColor = Color.white;

	public DragonColorDescription(DragonColorType colorType, Color baseColor, 
	                              Color additionalColor, Color hornsColor)
	{
		ColorType       = colorType;
		BaseColor       = baseColor;
		AdditionalColor = additionalColor;
		HornsColor 		= hornsColor;
	}
}
