/// <summary>
/// The game's full-screen forms, one per GuiForm.Type. None means no form.
/// </summary>
public enum FormType
{
    None,
    RouletteForm,
    SceneSelectorForm,
    InfoPanelForm,
    ShopForm,
    SpinGoldShop,
    MapForm,
    AttackForm,
    AttackPVPForm,
    StealForm,
    DailyBonusForm,
    CollectionsForm,
    DragonDefenseForm,
    RatingForm,
    SpecialEventRatingForm,
    TournamentsForm,
    NewsForm,
    SettingsForm,
    PlayerForm,
    EmblemForm,
    ColorSelectForm,
    IslandRewardForm,
    DisconnectForm,
    SkipAnimationForm,
    TutorialForm,
    NotifyForm,
    MessageBox,
    MessageBoxSmall
}
