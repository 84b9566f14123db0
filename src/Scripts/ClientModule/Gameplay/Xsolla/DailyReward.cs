using UnityEngine.XR.Interaction.Toolkit;

/// <summary>The daily reward that RewardsProvider spawns: picked up once, then it is gone.</summary>
public class DailyReward : Reward
{
    private bool _pickedUp;

    public void OnSelectEntered(SelectEnterEventArgs args)
    {
        if (_pickedUp)
        {
            return;
        }

        _pickedUp = true;
        OnPickUp.Invoke();
        Destroy(gameObject);
    }
}
