using System;
using LanvoRix;
using UnityEngine;

/// <summary>
/// An item the event's flying object drops. It falls to the island's lower edge, where it is lost, unless
/// the player taps it first, which collects it. Either way it hides and goes back to the pool. The prefab is
/// inactive; StartMovement shows it.
/// </summary>
public class TimedEventCollectableItem : MonoBehaviour
{
    [SerializeField]
    private float _fallSpeed = 120f;

    private Action<TimedEventCollectableItem> _returnToPool;
    private float _bottomY;

    private void Awake()
    {
        Clickable.Instance(this).OnClickEvent += OnClicked;
    }

    public void StartMovement(Vector3 position, float bottomY, Action<TimedEventCollectableItem> returnToPool)
    {
        transform.position = position;
        _bottomY = bottomY;
        _returnToPool = returnToPool;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        // Unscaled time, like the flying object that drops it.
        transform.Translate(Vector3.down * (_fallSpeed * Time.unscaledDeltaTime));
        if (transform.position.y <= _bottomY)
        {
            ReturnToPool();
        }
    }

    private void OnClicked(GameObject target)
    {
        TimedEventCollectableItemManager.Instance.AddCollectedItem();
        ReturnToPool();
    }

    private void ReturnToPool()
    {
        gameObject.SetActive(false);
        _returnToPool(this);
    }
}
