/*
 * Builds the file paths and URLs the game loads assets from, mostly under Unity's streaming-assets
 * folder with the result of getFilesystemPath() in front. The two HD flags from the constructor
 * pick an "hd" or "sd" subfolder; of the shown paths, only the GUI items path uses one. Banner
 * images instead go through GetRandomPath. It picks one base path from the list given to
 * SetResourcePaths and keeps it for later calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

class PathBuilder : IPathBuilder
{
	bool HDgui;
	bool HDres;
	protected AppConfig cfg;
	private List<string> pathsList = new List<string>();
	/// <summary>
	/// Empty means no base path has been picked yet. GetRandomPath fills it once, and this class
	/// never clears it, so later SetResourcePaths calls do not change an already chosen base.
	/// </summary>
	protected string ftpResourcePath = string.Empty;

	public PathBuilder(bool HDres, bool HDgui, AppConfig cfg)
	{
		this.HDgui = HDgui;
		this.HDres = HDres;
		this.cfg = cfg;
	}

	protected string graphicDefenitionPath()
	{
		return HDres == true ? "hd" : "sd";
	}

	protected string guiGraphicDefenitionPath()
	{
		return HDgui == true ? "hd" : "sd";
	}

	/// <summary>
	/// Returns an empty prefix, so each path below is exactly streamingAssetsPath plus its suffix.
	/// Subclasses can override it to put a root or scheme in front.
	/// </summary>
	protected override string getFilesystemPath()
	{
		return string.Empty;
	}

	public override string GetScenePath(string name)
	{
		return getFilesystemPath() + Application.streamingAssetsPath +
				 "/" + name;
	}

	public override string GetIslandPath(string name)
	{
		return getFilesystemPath() + Application.streamingAssetsPath +
				 "/islands/" + name;
	}

	/// <summary>
	/// For example, id 3 gives "&lt;streamingAssets&gt;/islands/island_3".
	/// </summary>
	public override string GetIslandsPath(int id)
	{
		return getFilesystemPath() + Application.streamingAssetsPath +
				 "/islands/island_" + id;
	}

	public override string GetMainXml()
	{
		return getFilesystemPath() + Application.streamingAssetsPath +
				 "/cfg/main.xml";
	}

	public override string GetFxXml()
	{
		return getFilesystemPath() + Application.streamingAssetsPath +
				 "/cfg/fx.xml";
	}

	public override string GetIslandMeshXml()
	{
		return getFilesystemPath() + Application.streamingAssetsPath +
				 "/cfg/island_mesh.xml";
	}

	public override string GetDragonColorXml()
	{
		return getFilesystemPath() + Application.streamingAssetsPath +
				 "/cfg/dragon_color.xml";
	}

	public virtual string GetVersionUrl()
	{
		return string.Empty;
	}

	public override string GetBuildVersionPath()
	{
		return "client";
	}

	/// <summary>
	/// The language code is formatted as a plain integer, so code 7 gives
	/// "&lt;streamingAssets&gt;/lng/7.xml".
	/// </summary>
	public override string GetLocalizationSetUrl(int lngCode)
	{
		return string.Format("{0}{1}/lng/{2}.xml", getFilesystemPath(),
							  Application.streamingAssetsPath, lngCode);
	}

	/// <summary>
	/// The subfolder follows HDgui. For example, HDgui true and name "menu" gives
	/// "&lt;streamingAssets&gt;/gui/hd/menu".
	/// </summary>
	public override string GetGuiItemsPath(string name)
	{
		return string.Format("{0}{1}/gui/{2}/{3}", getFilesystemPath(),
									 Application.streamingAssetsPath, guiGraphicDefenitionPath(),
									 name);
	}

	/// <summary>
	/// Points to the writable persistent-data folder and has no getFilesystemPath prefix. The
	/// prototype from GetNewUserData is read from streaming assets instead.
	/// </summary>
	public override string GetUserData()
	{
		return Application.persistentDataPath + "/user";
	}

	public override string GetNewUserData()
	{
		return string.Format("{0}{1}/cfg/{2}.json", getFilesystemPath(),
													 Application.streamingAssetsPath, "user_prototype");
	}

	public override string GetGuiPath(string name)
	{
		return getFilesystemPath() + Application.streamingAssetsPath +
				 			"/gui/" + name; 
	}

	public override string GetFxPath(string name)
	{
		return getFilesystemPath() + Application.streamingAssetsPath +
				 "/" + name;
	}

	/// <summary>
	/// Any type not listed returns an empty string.
	/// </summary>
	public override string GetBuildingName(BuildingType buildingType)
	{
		string buildingName = string.Empty;
		switch (buildingType)
		{
			case BuildingType.Kingdom: buildingName = "kingdom"; break;
			case BuildingType.Zappelin: buildingName = "zappelin"; break;
			case BuildingType.Bank: buildingName = "bank"; break;
			case BuildingType.Spin: buildingName = "spin"; break;
			case BuildingType.Gun: buildingName = "gun"; break;
			default: break;
		}
		return buildingName;
	}

	/// <summary>
	/// Only the type and level shape the result, for example Bank at level 2 gives "bank_2". An
	/// unlisted type gives "_2".
	/// </summary>
	public override string GetBuildingUniq(int islandId, BuildingType buildingType,
										   int buildingLevel, bool broken)
	{
		string buildingUniq = GetBuildingName(buildingType) + "_" + buildingLevel;
		return buildingUniq;
	}
	
	public override void SetResourcePaths(System.Collections.Generic.List<string> paths)
	{
		// Keeps a reference to the caller's list, so later changes to that list affect the pick in
		// GetRandomPath.
		pathsList = paths;
	}
	
	 /// <summary>
	 /// Random.Range with int bounds excludes the maximum, so the index is in [0, Count). With no
	 /// list entries and nothing picked, Path.Combine with an empty first part returns the filename
	 /// unchanged.
	 /// </summary>
	 public override string GetRandomPath(string filename)
	{
		if (ftpResourcePath.Length == 0 && pathsList.Count > 0)
		{
			int RandIndex = UnityEngine.Random.Range (0, pathsList.Count);
			ftpResourcePath = pathsList[RandIndex];
		}

		return System.IO.Path.Combine(ftpResourcePath, filename);
	}
	
	public override string GetBannerImagePath(string filename, string language)
	{
		// For example, ("promo", "en") becomes "promo_en" before the one-argument overload adds
		// its folder.
		return GetBannerImagePath(filename + "_" + language);
	}
	
	public override string GetBannerImagePath(string filename)
	{
		string path = "images";
		path += "_android";
		// Produces "images_android/<filename>" joined under the randomly picked base path.
		return GetRandomPath(path + "/" + filename);
	}
	
}
