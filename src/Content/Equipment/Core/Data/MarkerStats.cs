/*
 * Tunable marker numbers kept as an asset; the default spread curve runs linearly from 0 at 0 to
 * 10 at 1.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewMarkerStats", menuName = "SO/MarkerStats", order = 51)]
public class MarkerStats : ScriptableObject
{
    [SerializeField] private int _loaderCapacity = 200;
    [SerializeField] private float _fireRate = 10f;
    [SerializeField] private AnimationCurve _spreadCurve = AnimationCurve.Linear(0f, 0f, 1f, 10f);
    [SerializeField] private float _muzzleEnergy = 5000f;
    [SerializeField] private float _muzzleEnergyDeviation = 0f;
    [SerializeField] private float _twoHandsSpreadMultiplier = 0.5f;

    public float pronePullSpreadMultiplier = 1f;
    public float proneRecoverySpeed = 1f;

    public int LoaderCapacity => _loaderCapacity;
    public float FireRate => _fireRate;
    public AnimationCurve SpreadCurve => _spreadCurve;
    public float TwoHandsSpreadMultiplier => _twoHandsSpreadMultiplier;

    public float CalculateMuzzleEnergy()
    {
        // Random.Range on floats includes both ends: 5000 with a deviation of 100 gives 4900 to
        // 5100, and the default deviation of 0 gives exactly 5000.
        return _muzzleEnergy + Random.Range(-_muzzleEnergyDeviation, _muzzleEnergyDeviation);
    }
}
