using UnityEngine;

/// <summary>
/// A bar over a unit, such as its health or work, filled to Value from 0 to 1. UnitRadius and
/// UnitRadiusOffset are how far above the unit it is drawn.
/// </summary>
public class UnitGauge : MonoBehaviour
{
    public float Value { get; set; }

    public float UnitRadius { get; set; }

    public float UnitRadiusOffset { get; set; }
}
