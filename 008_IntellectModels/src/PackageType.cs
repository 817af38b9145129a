namespace IntellectModels
{
    /// <summary>
    /// Query asks, Answer replies.
    /// </summary>
    public enum PackageType
    {
        Query,
        Answer
    }
}
