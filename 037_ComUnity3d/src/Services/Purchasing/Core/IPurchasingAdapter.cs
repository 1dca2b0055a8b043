using System.Collections.Generic;
using Android.Runtime;

namespace Com.Unity3d.Services.Purchasing.Core {
	/// <summary>
	/// The Java purchasing adapter interface that IPurchasingAdapterInvoker implements.
	/// </summary>
	[Register ("com/unity3d/services/purchasing/core/IPurchasingAdapter", "", "Com.Unity3d.Services.Purchasing.Core.IPurchasingAdapterInvoker")]
	public partial interface IPurchasingAdapter : IJavaObject {
		[Register ("onPurchase", "(Ljava/lang/String;Lcom/unity3d/services/purchasing/core/ITransactionListener;Ljava/util/Map;)V", "GetOnPurchase_Ljava_lang_String_Lcom_unity3d_services_purchasing_core_ITransactionListener_Ljava_util_Map_Handler:Com.Unity3d.Services.Purchasing.Core.IPurchasingAdapterInvoker")]
		void OnPurchase (string p0, ITransactionListener p1, IDictionary<string, Java.Lang.Object> p2);

		[Register ("retrieveProducts", "(Lcom/unity3d/services/purchasing/core/IRetrieveProductsListener;)V", "GetRetrieveProducts_Lcom_unity3d_services_purchasing_core_IRetrieveProductsListener_Handler:Com.Unity3d.Services.Purchasing.Core.IPurchasingAdapterInvoker")]
		void RetrieveProducts (IRetrieveProductsListener p0);
	}

	/// <summary>
	/// The Java listener that IRetrieveProductsListenerInvoker implements.
	/// </summary>
	[Register ("com/unity3d/services/purchasing/core/IRetrieveProductsListener", "", "Com.Unity3d.Services.Purchasing.Core.IRetrieveProductsListenerInvoker")]
	public partial interface IRetrieveProductsListener : IJavaObject {
		[Register ("onProductsRetrieved", "(Ljava/util/List;)V", "GetOnProductsRetrieved_Ljava_util_List_Handler:Com.Unity3d.Services.Purchasing.Core.IRetrieveProductsListenerInvoker")]
		void OnProductsRetrieved (IList<Product> p0);
	}

	/// <summary>
	/// The Java transaction listener handed to OnPurchase; nothing calls its members.
	/// </summary>
	[Register ("com/unity3d/services/purchasing/core/ITransactionListener", "", "")]
	public partial interface ITransactionListener : IJavaObject {
	}

	/// <summary>
	/// The Java product that a products listener receives; nothing reads its members.
	/// </summary>
	[Register ("com/unity3d/services/purchasing/core/Product", DoNotGenerateAcw=true)]
	public partial class Product : Java.Lang.Object {
	}
}
