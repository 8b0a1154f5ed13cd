using UnityEngine;
using System;
using System.Collections.Generic;

using IXBERO.Storage;

namespace IXBERO.Scheduling{
	//Adjust time the the state it should be in at the current time, should run before anything else
	//ticks, time are vars in storage, we want to parse them here
	//The Timing.cs is managing scale and applying it to unity time

	//Your responsibility to adjust the time back when you are done.
	//You should do this from a layer above.

	public class TimingScaleRestore : MonoBehaviour {
		public static TimingScaleRestore Instance { get; private set; }

		private const string StoredScaleKey = "Scale";
		private const string ScaleUntilKey = "ScaleUntilTick";

		[SerializeField]
		private StorageLifecycle StorageLifecycle = StorageLifecycle.Game;
		[SerializeField]
		private string StorageKey = "Timing";

		public void SetScaleUntil(double scale, DateTime until){
			// Stored as UTC ticks so it can be compared with DateTime.UtcNow.Ticks.
			until = until.ToUniversalTime();

			Dictionary<string, object> dict = Storage.Storage.Get(StorageLifecycle).GetDictionary(StorageKey);

			if(Timing.Instance != null){
				// Only a future end time is used; a past one changes nothing.
				if(until.Ticks > DateTime.UtcNow.Ticks){
					Timing.scale = scale;
					dict[StoredScaleKey] = scale;
					dict[ScaleUntilKey] = until.Ticks;
				}
			}
		}
		private void Awake(){
			Instance = this;
			
			Dictionary<string, object> dict = IXBERO.Storage.Storage.Get(StorageLifecycle).GetDictionary(StorageKey);

			if(dict.ContainsKey(StoredScaleKey) && dict.ContainsKey(Timing.StartTicksKey) && dict.ContainsKey(Timing.BaseTimeKey) && dict.ContainsKey(ScaleUntilKey)){
				long baseTime = (long)dict[Timing.BaseTimeKey];
				long startTicks = (long)dict[Timing.StartTicksKey];
				double scale = (double)dict[StoredScaleKey];
				long scaleUntil = (long)dict[ScaleUntilKey];
				
				/* transform interval to equal real time */
				
				long timestamp = DateTime.UtcNow.Ticks;
				// Scaled time counts only up to the end time or now, whichever comes first.
				long time = Math.Min(scaleUntil, timestamp);
				
				// Example: scale 2, 30 s covered, base 100 s becomes 160 s in ticks.
				long adjustedBaseTime = (long) (baseTime + (time - startTicks) * scale);
				
				dict[Timing.StartTicksKey] = time;
				dict[Timing.BaseTimeKey] = adjustedBaseTime;
				// Scale goes back to 1, so Timing starts the next run at normal speed from this
				// point.
				dict[StoredScaleKey] = 1.0;
			}
		}
	}

}
