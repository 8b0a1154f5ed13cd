using System;
using System.Collections.Generic;
using IXBERO.Core;
using IXBERO.Storage;
using LanvoRix;
using UnityEngine;

/// <summary>
/// Blocks of the island's grid that stay locked until the player buys them. A locked block's cells
/// take no tiles; a tap on its sign offers it in BuyExpansionPopupState.
/// </summary>
public class CIGExpansions : MonoBehaviour
{
	/// <summary>
	/// The ground type of a locked cell; no tile requires it.
	/// </summary>
	public const int LockedType = -1;

	[Serializable]
	public class ExpansionBlock
	{
		public GridIndex origin;
		public GridSize size;
		/// <summary>
		/// Shown over the block while it is locked; tapping it offers the block.
		/// </summary>
		public GameObject sign;
		public bool unlocked;

		[NonSerialized]
		internal CIGExpansions owner;
		[NonSerialized]
		internal int[] groundTypes;

		/// <summary>
		/// Each block bought raises the next one's price by basePrice.
		/// </summary>
		public Currencies CalculatePrice()
		{
			return owner.basePrice * (owner._bought + 1);
		}
	}

	public ExpansionBlock[] blocks = new ExpansionBlock[0];
	public Currencies basePrice = new Currencies("Cash", 1000m, "Gold", 10m);

	private int _bought;
	/// <summary>The bought blocks by origin, kept in the game's Storage.</summary>
	private Dictionary<string, object> _state;

	private void Start()
	{
		IsometricGrid grid = IsometricIsland.Current(this).grid;
		_state = Storage.Get(StorageLifecycle.Game).GetDictionary("Expansions");
		_bought = _state.Count;
		foreach (ExpansionBlock block in blocks)
		{
			block.owner = this;
			if (_state.ContainsKey(block.origin.ToString()))
			{
				block.unlocked = true;
				block.sign.SetActive(false);
			}
			if (block.unlocked)
			{
				continue;
			}
			block.groundTypes = new int[block.size.u * block.size.v];
			for (int i = 0; i < block.groundTypes.Length; i++)
			{
				GridElement element = grid[block.origin.u + i % block.size.u, block.origin.v + i / block.size.u];
				block.groundTypes[i] = element.Type;
				element.Type = LockedType;
			}
			ExpansionBlock tapped = block;
			Clickable.Instance(block.sign).OnClickEvent += delegate
			{
				Offer(tapped);
			};
		}
	}

	private void Offer(ExpansionBlock block)
	{
		SingletonMonobehaviour<PopupManager>.Instance.RequestPopup<BuyExpansionPopupState>(delegate(State state)
		{
			((BuyExpansionPopupState)state).Block = block;
		});
	}

	/// <summary>
	/// Gives the block's cells back their ground, so tiles can be built there, and takes its sign away.
	/// </summary>
	public void UnlockBlock(ExpansionBlock block, Currencies paid)
	{
		if (block.unlocked)
		{
			return;
		}
		IsometricGrid grid = IsometricIsland.Current(this).grid;
		for (int i = 0; i < block.groundTypes.Length; i++)
		{
			grid[block.origin.u + i % block.size.u, block.origin.v + i / block.size.u].Type = block.groundTypes[i];
		}
		block.unlocked = true;
		_bought++;
		_state[block.origin.ToString()] = true;
		block.sign.SetActive(false);
		Debug.Log(string.Format("Expansion at {0} bought for {1}", block.origin, paid));
	}
}
