// Stand-in for the parts of Mono.Android that the Droid head's generated Resource designer files name:
// Android.Runtime.ResourceIdManager.UpdateIdValues() and the namespaces Android.Views, Android.Widget and
// Android.OS, which those files import. There are no Android resource ids here, so there is nothing to update.

namespace Android.Runtime
{
    /// <summary>
    /// Keeps the generated resource ids of the head in step with those of its libraries.
    /// </summary>
    public static class ResourceIdManager
    {
        /// <summary>
        /// Updates the resource ids; this phone has no Android resources, so none change.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Views
{
    /// <summary>
    /// Placeholder: the namespace is imported by the generated designer file.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Android.Widget
{
    /// <summary>
    /// Placeholder: the namespace is imported by the generated designer file.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Android.OS
{
    /// <summary>
    /// Placeholder: the namespace is imported by the generated designer file.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}
