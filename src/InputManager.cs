/*
 * Tracks whether current input is aimed at the game world rather than the UI: NGUI sends events
 * that hit no widget to the fallThrough object set in Start, and those presses or scroll-wheel
 * movement set IsGameInput until LateUpdate clears it.
 */
using UnityEngine;
using IXBERO.Core;
 
public class InputManager : SingletonMonobehaviour<InputManager>
{
    private bool waitTillEndOfFrame;
    private int downCount;
 
    public bool IsGameInput { get; private set; }
 
	void Start()
    {
        UICamera.fallThrough = gameObject;
	}
	
	void Update()
    {
        if (!Mathf.Approximately(0f, Input.GetAxis("Mouse ScrollWheel")))
        {
            IsGameInput = true;
            // A scroll counts for this frame only, unless a press is still down.
            if (downCount == 0) waitTillEndOfFrame = true;
        }
    }
 
    void LateUpdate()
    {
        if(waitTillEndOfFrame)
            IsGameInput = waitTillEndOfFrame = false;
    }
 
    void OnPress(bool isDown)
    {
        if (isDown)
        {
            // Counting overlapping presses keeps IsGameInput set until the last one is released.
            downCount++;
            if (downCount == 1) IsGameInput = true;
        }
        else
        {
            downCount--;
            if (downCount <= 0)
            {
                downCount = 0;
                waitTillEndOfFrame = true;
            }
        }
    }
}
