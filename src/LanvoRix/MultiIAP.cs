/*
 * Exposes one shared IIAP, created once as a Prime31IAP instance.
 */
namespace LanvoRix {
	public static class MultiIAP {
		static MultiIAP() {
			Instance = new Prime31IAP();
		}

		public static IIAP Instance {
			get;
			private set;
		}
	}
}
