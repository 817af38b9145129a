namespace IntellectGuiHost.Config.ViewModels
{
    /// <summary>
    /// HasErrors is meant to be read after ValidateAll has checked every field.
    /// </summary>
    public interface IValidatable
    {
        bool HasErrors { get; }
        void ValidateAll();
    }
}
