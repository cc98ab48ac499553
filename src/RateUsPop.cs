using Game;
using TabTale;

/// <summary>
/// The rate-us panel (Panel_RateUSPop) that the map opens after a level up. Rate reports Rate to
/// the rate-us service and turns rate-us off, as the settings' rate button does. However it
/// closes, the level up's trigger is spent, so the panel waits for the next level up.
/// </summary>
public class RateUsPop : GameGenericPopupBase
{
    [Inject]
    public GameRecordStateModel recordStateModel { get; set; }

    [Inject]
    public IRateUsService rateUsService { get; set; }

    protected override void OnButtonClickWithButtonName(string buttonName)
    {
        switch (buttonName)
        {
            case "RateusBtnRate":
                ((RateUsService)rateUsService).DialogResultEvent(RateUsDialogResult.Rate, false);
                recordStateModel.rateusEnabled = false;
                CloseBtnClick();
                break;
            default:
                base.OnButtonClickWithButtonName(buttonName);
                break;
        }
    }

    protected override void ClosePopup()
    {
        recordStateModel.shouldShowRateUs = false;
        base.ClosePopup();
    }
}
