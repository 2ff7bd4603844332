#pragma warning disable 1591

namespace Music.D {
	
	
	/// <summary>
	/// Represents the class that provides access to the resource in the package.
	/// A new resource class is created every time the package is rebuild.
	/// </summary>
    public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
	}
}
#pragma warning restore 1591
