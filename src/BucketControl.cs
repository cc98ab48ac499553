using Game;
using TabTale;
using ZenmeNia;

/// <summary>
/// The paint bucket's uses. Without buckets left and without a subscription the bucket popup
/// (ads or store) is shown instead of a fill.
/// </summary>
public class BucketControl
{
    [Inject]
    public GameGlobalData GlobalData { get; set; }

    [Inject]
    public GameRecordStateModel recordStateModel { get; set; }

    public bool ShouldShowBucketPopup()
    {
        return GlobalData.BucketNumber <= 0 && !GlobalData.IsSubscriptionActive();
    }

    public void ShowBucketPopup()
    {
        TallenorMainController.ShowPopup("BucketAdPopup", IModalMaskType.Masked);
    }

    /// <summary>
    /// One bucket is used; subscribers fill without using one up.
    /// </summary>
    public void UseBucket()
    {
        if (GlobalData.BucketNumber > 0 && !GlobalData.IsSubscriptionActive())
        {
            GlobalData.BucketNumber--;
        }
        TallenorSignals.BucketUpdateSingal.Dispatch();
    }

    /// <summary>
    /// A watched rewarded video gives RVBucketNumber buckets.
    /// </summary>
    public void AddRVReward()
    {
        recordStateModel.NumberOfRemainingBucket += GlobalData.RVBucketNumber;
        TallenorSignals.BucketUpdateSingal.Dispatch();
    }
}
