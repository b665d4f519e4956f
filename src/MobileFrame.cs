/*
 * Lobby popup that advertises mobile store pages. Three buttons open the Google Play, App Store
 * and Amazon links from AppConfig. On Enable, the background banner is loaded from the "mobile"
 * banner path while a loading indicator spins. Store links open only after the banner sprite
 * exists.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

class MobileFrame : GuiFrame
{
    private MoveControlEffect loadingEffect;
    private UrlImageLoader imageLoader;

    private Image image;

    private GuiControl Loading;
    private Button GooglePlay;
    private Button AppStore;
    private Button AmazonStore;

    IPathBuilder pathBuilder;
    private AppConfig config;

    public MobileFrame(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder, AppConfig config) : base(formManager, localizationManager) {
        this.pathBuilder = pathBuilder;
        this.config = config;
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }

    public override string PrefabName { get { return "MobileFrame"; } }
        
    protected override void InitFormControls() {

        GuiControl GooglePlayController = RootControl.Find("GooglePlay");
        if (GooglePlayController != null) {
            GooglePlay = GooglePlayController.GetComponent<Button>();
            // The lambda reads config when the button is clicked, so the link reflects the config
            // at click time.
            if (GooglePlay != null) GooglePlay.onClick.AddListener(() => OpenLink(config.GooglePlayLink));
        }

        GuiControl AppStoreController = RootControl.Find("AppStore");
        if (AppStoreController != null) {
            AppStore = AppStoreController.GetComponent<Button>();
            if (AppStore != null) AppStore.onClick.AddListener(() => OpenLink(config.AppStoreLink));
        }

        GuiControl AmazonStoreController = RootControl.Find("AmazonStore");
        if (AmazonStoreController != null) {
            AmazonStore = AmazonStoreController.GetComponent<Button>();
            if (AmazonStore != null) AmazonStore.onClick.AddListener(() => OpenLink(config.AmazonStoreLink));
        }
        
        GuiControl backgroundImage = RootControl.Find("backgroundImage");
        if (backgroundImage != null) {
            image = backgroundImage.GetComponent<Image>();
            imageLoader = backgroundImage.GetComponent<UrlImageLoader>();
        }

        Loading = RootControl.Find("Loading");
        // The indicator sits under the Loading object and is looked up only when Loading exists.
        if (Loading != null) loadingEffect = Loading.Find("LoadingIndicator").GetComponent<MoveControlEffect>();
	}
    

    private void OpenLink(string link) {
        // Empty links are ignored, and clicks do nothing until the banner sprite has loaded.
        if (String.IsNullOrEmpty(link)) return;
        if (image.sprite == null) return;
        Application.OpenURL(link);
    }

    public override void Enable() {
        base.Enable();
        // The banner is loaded again only while a download is running or no sprite exists. Once a
        // sprite is in place, later openings reuse it.
        if (imageLoader.InProgress || image.sprite == null) {
            Loading.gameObject.SetActive(true);
            loadingEffect.gameObject.SetActive(true);
            loadingEffect.Rotate(-240);
            
            imageLoader.Url = formManager.GetBannerImagePath("mobile");
        }
    }

}
