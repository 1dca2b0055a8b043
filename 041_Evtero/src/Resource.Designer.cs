#pragma warning disable 1591

namespace Evtero {
    
    
    public class Resource : global::_Microsoft.Android.Resource.Designer.Resource {
        
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
    }
}
#pragma warning restore 1591
