/*
 * Step status runs Open, Finished, Notified as 0, 1, 2, each with a Value string.
 */
using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.FeatureMap.Enums {
	public enum MapFeatureStepStatus {
		[Value("OPEN")] Open = 0,
		[Value("FINISHED")] Finished = 1,
		[Value("NOTIFIED")] Notified = 2
	}
}
