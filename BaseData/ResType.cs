namespace BaseData
{
    /// <summary>
    /// The kind of resource a search record is about; the page sends and reads it as its own
    /// number, so no number is named here.
    /// </summary>
    public enum ResType
    {
    }
}
