using IXBERO.Core;

/// <summary>
/// The game's tuning values, set on the scene object.
/// </summary>
public class CIGVariables : SingletonMonobehaviour<CIGVariables>
{
	/// <summary>
	/// Scales what speeding up with cash costs (1 = a tenth of the profit over the time left).
	/// </summary>
	public float speedupCostCashFactor = 1f;

	public float FactorForSpeedupCostCash()
	{
		return speedupCostCashFactor;
	}
}
