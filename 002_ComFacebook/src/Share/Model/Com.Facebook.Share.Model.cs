using Android.Runtime;

namespace Com.Facebook.Share.Model {

	// Bind the SDK's share models that the share utilities validate and convert; nothing here calls
	// their members.

	[Register ("com/facebook/share/model/ShareContent", DoNotGenerateAcw=true)]
	public abstract partial class ShareContent : global::Java.Lang.Object {
	}

	[Register ("com/facebook/share/model/ShareLinkContent", DoNotGenerateAcw=true)]
	public partial class ShareLinkContent : ShareContent {
	}

	[Register ("com/facebook/share/model/SharePhotoContent", DoNotGenerateAcw=true)]
	public partial class SharePhotoContent : ShareContent {
	}

	[Register ("com/facebook/share/model/ShareVideoContent", DoNotGenerateAcw=true)]
	public partial class ShareVideoContent : ShareContent {
	}

	[Register ("com/facebook/share/model/ShareMediaContent", DoNotGenerateAcw=true)]
	public partial class ShareMediaContent : ShareContent {
	}

	[Register ("com/facebook/share/model/ShareOpenGraphContent", DoNotGenerateAcw=true)]
	public partial class ShareOpenGraphContent : ShareContent {
	}

	[Register ("com/facebook/share/model/ShareCameraEffectContent", DoNotGenerateAcw=true)]
	public partial class ShareCameraEffectContent : ShareContent {
	}

	[Register ("com/facebook/share/model/ShareStoryContent", DoNotGenerateAcw=true)]
	public partial class ShareStoryContent : ShareContent {
	}

	[Register ("com/facebook/share/model/ShareMedia", DoNotGenerateAcw=true)]
	public abstract partial class ShareMedia : global::Java.Lang.Object {
	}

	[Register ("com/facebook/share/model/SharePhoto", DoNotGenerateAcw=true)]
	public partial class SharePhoto : ShareMedia {
	}

	[Register ("com/facebook/share/model/ShareVideo", DoNotGenerateAcw=true)]
	public partial class ShareVideo : ShareMedia {
	}

	[Register ("com/facebook/share/model/ShareOpenGraphValueContainer", DoNotGenerateAcw=true)]
	public abstract partial class ShareOpenGraphValueContainer : global::Java.Lang.Object {
	}

	[Register ("com/facebook/share/model/ShareOpenGraphAction", DoNotGenerateAcw=true)]
	public partial class ShareOpenGraphAction : ShareOpenGraphValueContainer {
	}

	[Register ("com/facebook/share/model/ShareOpenGraphObject", DoNotGenerateAcw=true)]
	public partial class ShareOpenGraphObject : ShareOpenGraphValueContainer {
	}

	[Register ("com/facebook/share/model/CameraEffectArguments", DoNotGenerateAcw=true)]
	public partial class CameraEffectArguments : global::Java.Lang.Object {
	}
}
