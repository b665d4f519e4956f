/*
 * Lobby frame for registering in a tournament. InitFormControls looks up the named child controls.
 * It wires the button to send "engageTournament" and close the form, and subscribes to the banner
 * loader's completion, the root control's per-frame OnUpdate and the server's "engageTournament"
 * callback. Enable hides the content, shows a spinning loader, sends "tournamentsInfo" and starts
 * the button's breathing animation. OnEngageTournament stores the server reply, sets the banner
 * URL, and fills in the button caption, player counts, time and prizes. ImageLoaded shows the
 * content once the banner has loaded, and ShowTournamentTimer counts down each frame when an end
 * time is known.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class TournamentsRegistrationFrame : GuiFrame
{
    #region Components
    
    private ScaleControlEffect scale;

    private MoveControlEffect loadingEffect;
    
    private UrlImageLoader imageLoader;
    
    private Image image;

    private GuiControl Loading;
    
    private Button button;
    
    private TextMeshProUGUI buttonText;
    
    private TextMeshProUGUI vikingText;
    private TextMeshProUGUI timerText;
    
    private Image vikingIcon;
    private Image timerIcon;

    private GuiControl goldPanel;
    private GuiControl silverPanel;
    private GuiControl bronzePanel;
    
    /// <summary>
    /// Ordered gold, silver, bronze; index i pairs with CupPrizes[i] from the server.
    /// </summary>
    private List<TournamentCupPrize> Prises = new List<TournamentCupPrize>(3);
    #endregion
    
    #region Fields
    
    private TournamentsType tournamentsType;

    /// <summary>
    /// Chooses the button caption: "results" when true, "participate" when false.
    /// </summary>
    private bool engageStatus;

    /// <summary>
    /// -1 means the reply had no end time. In that case the counter text and icon are shown instead
    /// of a countdown.
    /// </summary>
    private int tournamentSeconds = -1;
    
    private string hour = string.Empty;

    private string minute = string.Empty;

    /// <summary>
    /// Last hours and minutes shown; the timer text is rebuilt only when one of them changes.
    /// </summary>
    private int prevElapsedHours = -1;

    private int prevElapsedMinutes = -1;

    /// <summary>
    /// Absolute Time.time when the countdown ends; -1 means no countdown is running.
    /// </summary>
    private float tournamentEndTime = -1;
    
    private readonly IPathBuilder pathBuilder;
    #endregion
    public TournamentsRegistrationFrame(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder) : base(formManager, localizationManager)
    {
        this.pathBuilder = pathBuilder;
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override string PrefabName { get { return "TournamentsRegistrationFrame"; } }

    protected override void InitFormControls()
    {
        GuiControl buttonControl = RootControl.Find("tournamentButton");
        
        if (buttonControl != null) {
            button = buttonControl.GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                // Marked as engaged on the client side right when the command is sent, without
                // waiting for a reply.
                formManager.IsEngagedInTournament = true;
                ClientTransportManager.SendCommand("engageTournament");
                formManager.HideMessageBox();
                formManager.HideSceneForms(FormType.TournamentsForm);
            });
            
            var textControl = buttonControl.Find("tournamentButtonText");
            
            if (textControl != null)
            {
                buttonText = textControl.GetComponent<TextMeshProUGUI>();
            }
            
            scale = buttonControl.GetComponent<ScaleControlEffect>();
        }

        var backgroundControl = RootControl.Find("imgBackground");
        
        if (backgroundControl != null && backgroundControl)
        {
            image = backgroundControl.GetComponent<Image>();
            
            imageLoader = backgroundControl.GetComponent<UrlImageLoader>();
            
            if (imageLoader != null)
            {
                // Banner content stays hidden until this callback reports a successful load.
                imageLoader.OnLoadingComplete += ImageLoaded;
            }
        }

        Loading = RootControl.Find("Loading");
        
        if (Loading != null)
        {
            var loadingIndicator = Loading.Find("LoadingIndicator");
            loadingEffect = loadingIndicator.GetComponent<MoveControlEffect>();
        }

        GuiControl vikingTextControl = RootControl.Find("vikingText");
        if (vikingTextControl != null)
        {
            vikingText = vikingTextControl.GetComponent<TextMeshProUGUI>();
        }
        
        GuiControl timerTextControl = RootControl.Find("timerText");
        if (timerTextControl != null)
        {
            timerText = timerTextControl.GetComponent<TextMeshProUGUI>();
        }
        
        GuiControl vikingIconControl = RootControl.Find("vikingIcon");
        if (vikingIconControl != null)
        {
            vikingIcon = vikingIconControl.GetComponent<Image>();
        }
        
        GuiControl timerIconControl = RootControl.Find("timerIcon");
        if (timerIconControl != null)
        {
            timerIcon = timerIconControl.GetComponent<Image>();
        }
        
        goldPanel = RootControl.Find("GoldPanel");
        silverPanel = RootControl.Find("SilverPanel");
        bronzePanel = RootControl.Find("BronzePanel");
        
        Prises.Add(new TournamentCupPrize(goldPanel));
        Prises.Add(new TournamentCupPrize(silverPanel));
        Prises.Add(new TournamentCupPrize(bronzePanel));

        hour = localizationManager.Translate("hour");
        minute = localizationManager.Translate("minute");
        
        // Drives ShowTournamentTimer once per root-control update.
        RootGuiControl.OnUpdate += OnUpdate;

        ClientTransportManager.Instance.Transport.AddCallback("engageTournament", OnEngageTournament);
    }

    private void OnUpdate(object sender, EventArgs e)
    {
        ShowTournamentTimer();
    }
    
    private void ImageLoaded(bool success)
    {
        if (success)
        {
            // Inside the success branch this always hides the loader.
            Loading.gameObject.SetActive(success == false);
            
            button.gameObject.SetActive(success);
            goldPanel.gameObject.SetActive(success);
            silverPanel.gameObject.SetActive(success);
            bronzePanel.gameObject.SetActive(success);
            
            // The counter icon and text appear only when no countdown is running.
            vikingIcon.enabled = (tournamentSeconds == -1);
            vikingText.enabled = vikingIcon.enabled;
            
            timerIcon.enabled = true;
            timerText.enabled = true;
        }
        else
        {
            // A failed banner load closes the message box.
            formManager.HideMessageBox();
        }
    }

    public override void Enable()
    {
        TournamentsManager.Instance.RefreshData();
        
        ClientTransportManager.SendCommand("tournamentsInfo");
        
        // Content is hidden on every enable and revealed only by ImageLoaded.
        button.gameObject.SetActive(false);
        
        goldPanel.gameObject.SetActive(false);
        silverPanel.gameObject.SetActive(false);
        bronzePanel.gameObject.SetActive(false);
        
        vikingText.enabled = false;
        timerText.enabled = false;

        vikingIcon.enabled = false;
        timerIcon.enabled = false;
        
        base.Enable();

        Loading.gameObject.SetActive(true);
        loadingEffect.gameObject.SetActive(true);
        loadingEffect.Rotate(-240);
        
        // Clearing old handlers first keeps repeated Enable calls from adding the restart handler
        // more than once. The handler restarts the animation whenever it ends, so it loops.
        scale.RemoveAllListeners();
        scale.OnScaleFinish += (s, a) =>
        {
            scale.PlayBreathingAnimation();
        };
        scale.PlayBreathingAnimation();
    }

    private void SetBannerImage()
    {
        // Example: a type value of 2 gives the key "tournament_2".
        imageLoader.Url = formManager.GetBannerImagePath("tournament_" + (int)tournamentsType);
    }
    
    private void OnEngageTournament(Command cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Json))
        {
            return;
        }
            
        var hash = cmd.Body as Hashtable;
        if (hash == null)
        {
            return;
        }

        // Missing keys fall back to type 0, status false, no end time, size 0, max 0 and tTime -1.
        tournamentsType = (TournamentsType)hash.TryGet("tType", 0);
        engageStatus = hash.TryGet("status", false);
        tournamentSeconds = hash.TryGet("endSeconds", -1);

        var size = hash.TryGet("size", 0);
        var max = hash.TryGet("max", 0);
        var tTime = hash.TryGet("tTime", -1);

        SetBannerImage();

        if (buttonText != null)
        {
            buttonText.text = engageStatus ? localizationManager.Translate("results") : localizationManager.Translate("participate");
        }
        
        if (tournamentSeconds != -1)
        {
            // Converts the relative seconds from the server into an absolute Time.time deadline
            // for ShowTournamentTimer.
            tournamentEndTime = Time.time + tournamentSeconds;
            vikingText.text = string.Empty;
        }
        else
        {
            // Example: size 12 and max 50 show "12/50".
            vikingText.text = string.Format("{0}/{1}", size, max);    
            timerText.text = GetTime(tTime);    
        }

        if (hash.ContainsKey("prizes"))
        {
            var prizesHash = hash["prizes"] as Hashtable;
            if (prizesHash != null)
            {
                var prizes = new TournamentsPrizesData(prizesHash);

                for (var i = 0; i < prizes.CupPrizes.Count; i++)
                {
                    // Indexes Prises directly, which holds three entries.
                    Prises[i].SetPlace(prizes.CupPrizes[i].MinPlace, prizes.CupPrizes[i].MaxPlace);
                    Prises[i].SetPrizes(prizes.CupPrizes[i].Prizes);
                }
            }
        }
    }

    /// <summary>
    /// Example: 3725 s gives hours 1 and mins 2, shown as 1, the hour suffix, ":02" and the minute
    /// suffix. 59 s gives "&lt; 1" plus the minute suffix. Zero or less gives an empty string.
    /// </summary>
    private string GetTime(int seconds)
    {
        if (seconds > 0)
        {
            var hours = seconds / 3600;
            var mins = (seconds / 60) % 60;
            if (hours <= 0 && mins <= 0)
            {
                return "< 1" + minute;
            }
            
            var time = hours + hour + ":" + (mins < 10 ? "0" : string.Empty) + mins + minute;
            return time;            
        }
        else
        {
            return string.Empty;
        }
    }

    private void ShowTournamentTimer()
    {
        if (tournamentEndTime < 0)
        {
            return;
        }
        
        // Both values are truncated to whole seconds before subtracting, so the count steps in
        // whole seconds.
        var elapsedSeconds = (int)tournamentEndTime - (int)Time.time;
        
        if (elapsedSeconds <= 0)
        {
            timerText.text = string.Empty;
            // Resetting to -1 stops further timer work until a new reply arrives.
            tournamentEndTime = -1;
            return;
        }

        var hours = elapsedSeconds / 3600;
        // Minutes within the current hour. Example: 7300 s gives hours 2 and mins 1, shown as "2",
        // the hour suffix, ":01" and the minute suffix.
        var mins = (elapsedSeconds / 60) % 60;

        if (hours != prevElapsedHours || mins != prevElapsedMinutes)
        {
            prevElapsedHours = hours;
            prevElapsedMinutes = mins;

            if (hours <= 0 && mins <= 0)
            {
                timerText.text = "< 1" + minute;
                return;
            }
            
            timerText.text = hours + hour + ":" + (mins < 10 ? "0" : string.Empty) + mins + minute;
        }
    }
}
