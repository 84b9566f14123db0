/*
 * Registers its transform as the reward spawn point, but only if the RewardsProvider singleton
 * already exists at Awake.
 */
using UnityEngine;

public class RewardSpawnPoint : MonoBehaviour
{
    private void Awake()
    {
        if (RewardsProvider.Exists)
        {
            RewardsProvider.Instance.RegisterPoint(transform);
        }
    }
}
