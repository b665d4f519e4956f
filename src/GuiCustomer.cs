using UnityEngine;

/// <summary>
/// The look of the social network buttons for the network the app is built for.
/// </summary>
internal class GuiCustomer
{
    private static GuiCustomer instance;

    private readonly SocialNetworks network;

    public GuiCustomer(SocialNetworks network)
    {
        this.network = network;
    }

    public static GuiCustomer Instance
    {
        get { return instance ?? (instance = new GuiCustomer(SocialNetworks.Facebook)); }
        set { instance = value; }
    }

    public string GetNameCurrentNetworkSprite()
    {
        return "icon_" + network.ToString().ToLowerInvariant();
    }

    public Color GetColorCurrectNetworkBtn()
    {
        return network == SocialNetworks.Facebook ? new Color(0.23f, 0.35f, 0.6f) : Color.white;
    }
}
