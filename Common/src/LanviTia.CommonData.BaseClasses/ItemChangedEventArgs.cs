namespace LanviTia.CommonData.BaseClasses
{
    /// <summary>Says which property of which item (by its position in the collection) changed.</summary>
    public class ItemChangedEventArgs : EventArgs
    {
        public ItemChangedEventArgs(string propertyName, int index)
        {
            PropertyName = propertyName;
            Index = index;
        }

        public string PropertyName { get; }

        public int Index { get; }
    }
}
