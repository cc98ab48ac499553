namespace Game
{
    /// <summary>
    /// One collection pack: id is the pack title the items carry, icon and cover are Resources
    /// names, showDate is parsed with DateTime.Parse and cateType becomes the pack's itemType.
    /// </summary>
    public class CollectionData
    {
        public string id = string.Empty;
        public string icon = string.Empty;
        public string cover = string.Empty;
        public string showDate = "2000-01-01";
        public int version;
        public bool isNew;
        public string title = string.Empty;
        public int cateType;
    }
}
