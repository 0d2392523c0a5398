namespace TelleRo.Views
{
    /// <summary>
    /// A modal page that sets its own insets; App leaves its padding alone when it appears.
    /// </summary>
    public interface IOverrideSafeAreaInsets
    {
    }
}
