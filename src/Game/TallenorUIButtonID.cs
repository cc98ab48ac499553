namespace Game
{
    /// <summary>
    /// Ids of buttons handled by id; None means the button is handled by its key.
    /// </summary>
    public enum TallenorUIButtonID
    {
        None,
        Common_Ok,
        Common_Back,
        Popup_Close,
        Popup_StoreClose,
        Popup_StoreDetail,
    }
}
