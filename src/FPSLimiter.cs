using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the frame rate at the limited rate, except while any requester holds an unlimited request
/// (e.g. a scrolling popup while it is open). Every push needs a matching pop by the same requester.
/// </summary>
public class FPSLimiter : IXBERO.Core.SingletonMonobehaviour<FPSLimiter>
{
    [SerializeField]
    private int _limitedFrameRate = 30;
    [SerializeField]
    private int _unlimitedFrameRate = 60;

    private readonly List<object> _unlimitedRequests = new List<object>();

    protected override void Awake()
    {
        base.Awake();
        if (_isValidNewInstance)
        {
            Apply();
        }
    }

    public void PushUnlimitedFPSRequest(object requester)
    {
        _unlimitedRequests.Add(requester);
        Apply();
    }

    public void PopUnlimitedFPSRequest(object requester)
    {
        _unlimitedRequests.Remove(requester);
        Apply();
    }

    private void Apply()
    {
        Application.targetFrameRate = _unlimitedRequests.Count > 0 ? _unlimitedFrameRate : _limitedFrameRate;
    }
}
