using System;
using System.Collections.Generic;
using IXBERO.Core;
using LanvoRix;
using UnityEngine;

/// <summary>
/// Now and then gives a driving vehicle a mission: IconManager shows its balloon over the vehicle for
/// the mission's span, and a tap on the balloon pays the mission's reward with a pling.
/// </summary>
public class CIGFeedbackManager : MonoBehaviour
{
	[Serializable]
	public class Mission
	{
		public CIGEnums.SpeechBaloonType MissionType;
		public float duration = 10f;
		public decimal cashReward = 50m;

		public void OnIconClicked(VehicleWithMission vehicleWithMission)
		{
			Vehicle vehicle = vehicleWithMission.Vehicle;
			if (vehicle == null)
			{
				return;
			}
			IsometricIsland.Current(vehicle).gameState.EarnCurrencies(new Currencies("Cash", cashReward));
			SingletonMonobehaviour<IconManager>.Instance.Show(CIGEnums.PlingType.Cash, "+" + Formatter.GameCurrency(cashReward), vehicle.transform.position);
		}
	}

	public class VehicleWithMission
	{
		public Vehicle Vehicle;
		public Mission Mission;
		/// <summary>
		/// Game time (Time.time) at which the balloon shows and goes.
		/// </summary>
		public float StartTime;
		public float EndTime;
	}

	public Mission[] missions = new Mission[0];
	public float minInterval = 20f;
	public float maxInterval = 40f;

	private readonly List<VehicleWithMission> _current = new List<VehicleWithMission>();
	private float _nextMissionTime;

	private void Start()
	{
		_nextMissionTime = Time.time + UnityEngine.Random.Range(minInterval, maxInterval);
	}

	private void Update()
	{
		if (Time.time < _nextMissionTime || missions.Length == 0)
		{
			return;
		}
		_nextMissionTime = Time.time + UnityEngine.Random.Range(minInterval, maxInterval);
		_current.RemoveAll(m => m.Vehicle == null || m.EndTime <= Time.time);
		// Only a vehicle that drives and has no balloon yet gets a mission.
		List<Vehicle> free = new List<Vehicle>(IsometricIsland.Current(this).grid.GetComponentsInChildren<Vehicle>());
		free.RemoveAll(v => v.IsStuck || _current.Exists(m => m.Vehicle == v));
		if (free.Count == 0)
		{
			return;
		}
		Mission mission = missions[UnityEngine.Random.Range(0, missions.Length)];
		VehicleWithMission given = new VehicleWithMission
		{
			Vehicle = free[UnityEngine.Random.Range(0, free.Count)],
			Mission = mission,
			StartTime = Time.time,
			EndTime = Time.time + mission.duration
		};
		_current.Add(given);
		SingletonMonobehaviour<IconManager>.Instance.ShowMission(given);
	}
}
