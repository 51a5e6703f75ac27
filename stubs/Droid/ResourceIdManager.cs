// Stand-in for Xamarin.Android's Android.Runtime.ResourceIdManager: the ids in the head's
// Resource class are already final, so there is nothing to update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
