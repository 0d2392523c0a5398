namespace TelleRo.Helpers
{
    /// <summary>
    /// The app's list type: an ObservableCollection whose AddRange raises one change for the lot.
    /// </summary>
    public class ObservableRangeCollection<T> : MvvmHelpers.ObservableRangeCollection<T>
    {
    }
}
