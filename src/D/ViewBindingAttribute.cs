/*
 * Fills an object's view properties from a view by reflection. Each property that carries the
 * attribute gets the child view with its ResourceId.
 */
using System.Reflection;
using Android.Views;

namespace Music.D
{
    /// <summary>
    /// Marks a property to hold the view with ResourceId; InitializeView fills them all.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ViewBindingAttribute : Attribute
    {
        public int ResourceId { get; set; }

        public static void InitializeView(object target, View view)
        {
            // Public and non-public instance properties are both searched, so private bound
            // properties are filled too.
            foreach (var property in target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var binding = property.GetCustomAttribute<ViewBindingAttribute>();
                if (binding != null)
                {
                    // A missing id stores null. The found view's runtime type must fit the
                    // property's type, or SetValue throws.
                    property.SetValue(target, view.FindViewById<View>(binding.ResourceId));
                }
            }
        }
    }
}
