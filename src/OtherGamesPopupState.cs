using IXBERO.Promo;
using UnityEngine;

/// <summary>
/// Lists the other games of the cross-promotion server, each as an OtherGameItem cell under the view's
/// scroll view, once their icons have arrived. The list is asked for on the first open only.
/// </summary>
public class OtherGamesPopupState : PopupBaseState
{
	[SerializeField]
	private string _quanotroGameId;
	[SerializeField]
	private QuanoTroGames _moreGames;
	[SerializeField]
	private OtherGameItem _itemPrefab;

	private bool _requested;

	public override void Enter(State oldState)
	{
		base.Enter(oldState);
		if (!_requested)
		{
			_requested = true;
			var bindings = LanvoRix.MultiplatformManager.Instance.NativeBindings;
			_moreGames.Initialise(_quanotroGameId, bindings.OpenAppInStore, bindings.IsAppInstalled, 720);
			_moreGames.GetMoreGamesList(true, ShowGames, true);
		}
	}

	private void ShowGames(QuanoTroGame[] games)
	{
		Transform list = ((OtherGamesPopupView)View).Scrollview.transform;
		foreach (var game in games)
		{
			Instantiate(_itemPrefab, list).Init(game);
		}
	}
}
