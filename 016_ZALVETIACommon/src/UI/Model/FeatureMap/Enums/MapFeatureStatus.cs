/*
 * Feature status with upper-case Value strings; Active is zero.
 */
using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.FeatureMap.Enums {
	public enum MapFeatureStatus {
		[Value("ACTIVE")] Active = 0,
		[Value("CLOSED")] Closed = 1
	}
}
