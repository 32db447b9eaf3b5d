namespace PathFinderSDK.Models
{
    /// <summary>
    /// Base of the view models: the same change notification as the models.
    /// </summary>
    public class ViewModelBase : ModelBase
    {
    }
}
