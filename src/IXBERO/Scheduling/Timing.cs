/*
 * Keeps a scaled game clock in seconds, derived from real UTC ticks, and stores its anchors in a
 * Storage dictionary so the clock carries on across sessions. Game time is the base time plus
 * elapsed real ticks times the scale, plus a jump offset. All of these are counted in 100 ns ticks
 * and then converted to seconds. Changing the scale rebases the clock so that time stays
 * continuous. Awake must run before any static accessor, since they all go through Instance and
 * _state.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

using IXBERO.Storage;

namespace IXBERO.Scheduling{
	public class Timing : MonoBehaviour {

		//Used from Storage
		public const string BaseTimeKey = "BaseTime";
		public const string StartTicksKey = "StartTicks";
		public const string OffsetKey = "Offset";

		[SerializeField]
		private StorageLifecycle StorageLifecycle = StorageLifecycle.Game;
		[SerializeField]
		private string StorageKey = "Timing";

		public delegate void TimeJumpHandler();
		public event TimeJumpHandler TimeJump;

		//Time
		public double maximumTimeScale = 5;
		public Timing(){
			_offset=0;
			_startTicks = -1L;
		}

		private long _baseTime = 0L;
		/// <summary>
		/// -1 means no anchor yet; Awake replaces it with the stored ticks or the current ticks.
		/// </summary>
		private long _startTicks = -1L;
		/// <summary>
		/// Total ticks added by MakeTimeJump, stored under OffsetKey.
		/// </summary>
		private long _offset = 0L;
		private double _scale = 1.0;

		private Dictionary<string, object> _state;

		public static Timing Instance;

		public static double scale {
			get {
				return Instance.GameScale;
			}
			set {
				Instance.GameScale = value;
			}
		}
		public static double time {
			get {
				return Instance.GameTime;
			}
		}

		public static DateTime ToUtc(double seconds) {
			return Instance.ToUtc_internal(seconds);
		}

		public static double UtcNow {
			get {
				// Seconds since DateTime.MinValue, so this has a different origin from GameTime,
				// which counts from the first stored start.
				return DateTime.UtcNow.Ticks * 0.0000001;
			}
		}

		/// <summary>
		/// Reads fixed-width fields as local time: four digits of year, then two each of month,
		/// day, hour, minute and second. It returns whole UTC seconds since DateTime.MinValue; any
		/// parse or range failure logs a warning and returns 0.
		/// </summary>
		public static long ConvertYMDhmsToUtc(string ymdhms){
			try{
				int year = int.Parse(ymdhms.Substring(0, 4));
				int month = int.Parse(ymdhms.Substring(4, 2));
				int day = int.Parse(ymdhms.Substring(6, 2));
				int hour = int.Parse(ymdhms.Substring(8, 2));
				int minute = int.Parse(ymdhms.Substring(10, 2));
				int second = int.Parse(ymdhms.Substring(12, 2));
				DateTime utc = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local).ToUniversalTime();
				return utc.Ticks/TimeSpan.TicksPerSecond;
			} catch (Exception e){
				Debug.LogWarning(string.Format("Unable to parse ymdhms format {0}: {1}.", ymdhms, e));
				return 0;
			}
		}

		public double GameScale {
			get {
				return _scale;
			}
			set {
				// Rebases the game clock first, then clamps and applies Unity's time scale.
				SetBuildingScale(value);
				SetAnimationScale(value);
			}
		}
		public double GameTime {
			get {
				// An offset of one hour (36,000,000,000 ticks) adds 3600 to the result.
				return _offset * 0.0000001 + GameTimeWithoutOffset;
			}
		}

		[System.Obsolete("Use Timing.GameTime")]
		public double t {
			get {
				return GameTime;
			}
		}
		[System.Obsolete("Use Timing.GameScale")]
		public double s {
			get {
				return GameScale;
			}
			set {
				GameScale = value;
			}
		}
		public void SetGameScale(double scale, double animationScaleMultiplier) {
			SetBuildingScale(scale);
			SetAnimationScale(scale * animationScaleMultiplier);
		}

		public void MakeTimeJump(TimeSpan jump) {
			_offset += jump.Ticks;
			// The jump is persisted so it survives a restart, and TimeJump listeners are notified
			// only after that.
			_state[OffsetKey] = _offset;
			FireTimeJump();
		}

		private double GameTimeWithoutOffset {
			get {
				// Example: base 0 and 10 s of real ticks (100,000,000) at scale 2 give 20 seconds.
				return (_baseTime + (DateTime.UtcNow.Ticks - _startTicks) * GameScale) * 0.0000001;
			}
		}

		private void SetBuildingScale(double scale) {
			// This must be read before _startTicks and _scale change, because
			// GameTimeWithoutOffset uses both. Example: at 20 s game time, the base becomes
			// 200,000,000 ticks and start becomes now, so time carries on from 20 at the new rate.
			_baseTime = (long) (TimeSpan.TicksPerSecond * GameTimeWithoutOffset);
			_startTicks = DateTime.UtcNow.Ticks;
			_state[StartTicksKey] = _startTicks;
			_state[BaseTimeKey] = _baseTime;
			_scale = scale;
		}

		private void SetAnimationScale(double scale) {
			// Clamped to 1..maximumTimeScale: with the default maximum of 5, a scale of 10 gives 5
			// and a scale of 0.5 gives 1.
			Time.timeScale = (float) Math.Max(1, Math.Min(maximumTimeScale, scale));
		}

		private DateTime ToUtc_internal(double seconds) {
			// At scale 1 this inverts GameTime, mapping a game time back to real UTC ticks.
			long ticks = (long) (seconds * TimeSpan.TicksPerSecond - _offset - _baseTime + _startTicks);
			return new DateTime(ticks);
		}

		private void Awake()
		{
			// The static accessors read this field, so a later Timing replaces an earlier one.
			Instance = this;

			_state = Storage.Storage.Get(StorageLifecycle).GetDictionary(StorageKey);
			// Both anchors are needed to resume; otherwise the clock starts at 0 now and both
			// anchors are stored.
			if(_state.ContainsKey(StartTicksKey) && _state.ContainsKey(BaseTimeKey))
			{
				_startTicks = (long)_state[StartTicksKey];
				_baseTime = (long)_state[BaseTimeKey];
			}
			else
			{
				_startTicks = DateTime.UtcNow.Ticks;
				_baseTime = 0;

				_state[StartTicksKey] = _startTicks;
				_state[BaseTimeKey] = _baseTime;
			}
			
			object offsetObject;
			// The offset is optional and is only taken when it is stored as a long.
			if(_state.TryGetValue(OffsetKey, out offsetObject) && offsetObject is long)
			{
				_offset = (long)offsetObject;
			}
		}

		private void OnDestroy() {
			// Resets Unity's time scale so that a destroyed Timing leaves no speed-up behind.
			Time.timeScale = 1;
		}
	
		private void FireTimeJump() {
			if (TimeJump != null) {
				TimeJump();
			}
		}
	}
}
