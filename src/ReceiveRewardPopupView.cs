/*
 * Popup that shows a reward, either for an unlocked achievement or for a plain currency amount, as
 * a title, an icon and up to two currency rows. Both entry points end in UpdateCurrencies, which
 * picks the rows to show.
 */
using UnityEngine;
using LanvoRix;

public class ReceiveRewardPopupView : PopupBaseView
{
	public UILabel TitleLabel;
	public UISprite IconSprite;

	public UIToggleImages Currency1Toggle;
	public UILabel Reward1;
	
	public UIToggleImages Currency2Toggle;
	public UILabel Reward2;

	/// <summary>
	/// Overlay clicks do not close this popup, so it must be closed another way.
	/// </summary>
	public override void OnBlackOverlayClicked()
	{
		//Do nothing.
	}

	public void UpdateValues( CIGAchievementManager.UnlockedAchievement unlockedAchievement )
	{
		AchievementLevel level = unlockedAchievement.Definition.GetLevel( unlockedAchievement.Level );
		// The target scaled for this level picks the singular or plural title and fills its format
		// slot.
		float target = unlockedAchievement.Definition.ScaledTarget( unlockedAchievement.Level );

		IconSprite.spriteName = unlockedAchievement.Definition.SpriteName;

		TitleLabel.text = string.Format( Localization.Get( CIGUtilities.IsSingular( target ) ? unlockedAchievement.Definition.TitleSingular : unlockedAchievement.Definition.TitlePlural, true ) , target );

		// If the level is missing, a zero reward is shown.
		UpdateCurrencies( level != null ? level.Reward : Currencies.Zero );
	}

	public void SetCurrencyReward( Currencies currencies )
	{
		IconSprite.spriteName = "reward_smiles";

		TitleLabel.text = Localization.Get( "you_received", true );

		UpdateCurrencies( currencies );
	}

	private void UpdateCurrencies( Currencies currency )
	{
		bool hasCash = CIGUtilities.HasCash( currency );
		bool hasGold = CIGUtilities.HasGold( currency );

		// Row one shows cash if there is any, and otherwise gold; Toggle(!hasCash) switches its
		// icon.
		Reward1.text = Formatter.GameCurrency( currency.GetValue( hasCash ? "Cash" : "Gold" ) );
		Currency1Toggle.Toggle( !hasCash );

		Reward2.text = Formatter.GameCurrency( currency.GetValue( "Gold" ) );
		Currency2Toggle.Toggle( true );
		// Row two always shows gold, and is visible only when both cash and gold are present. Gold
		// alone shows only row one.
		Reward2.enabled = Currency2Toggle.enabled = hasCash && hasGold;
	}
}
