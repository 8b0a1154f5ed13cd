/*
 * Shows one currency reward on a reward track and lets the player collect it. Init must run before
 * the other methods, which read the stored reward. UpdateStepObject turns the reward's unlocked
 * and collected flags into the state of the button, text, collected sprite and tween.
 */
using LanvoRix;
using Tweening;
using UnityEngine;

public class TimedEventRewardStep : MonoBehaviour
{
    [SerializeField]
    private UILabel _rewardText;

    [SerializeField]
    private UIButton _collectButton;

    [SerializeField]
    private GameObject _rewardCollectedSprite;

    [SerializeField]
    private Tweener _tweener;

    private TimedEventCurrencyCollectableReward _reward;

    public void Init(TimedEventCurrencyCollectableReward reward)
    {
        _reward = reward;
        _rewardText.text = Formatter.GameCurrency(reward.RewardValue);
    }

    public void OnCollectCurrencyClicked()
    {
        _reward.Collect();
        // Refreshing right after collecting disables the button and shows the collected sprite at
        // once.
        UpdateStepObject();
    }

    public void UpdateStepObject()
    {
        bool unlocked = _reward.Unlocked;
        bool collected = _reward.Collected;

        _collectButton.enabled = unlocked && !collected;
        _rewardText.enabled = !collected;
        _rewardCollectedSprite.SetActive(collected);

        // The tween runs only while the reward is collectable; once collected it is stopped and
        // reset.
        if (!_tweener.IsPlaying && unlocked && !collected)
            _tweener.Play();
        else if (_tweener.IsPlaying && collected)
        {
            _tweener.Stop();
            _tweener.Reset(false);
        }
    }
}
