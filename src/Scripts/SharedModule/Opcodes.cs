/// <summary>
/// Message opcodes stored as ushort and numbered 100, 101 and 102 in declaration order.
/// </summary>
public enum Opcodes : ushort
{
    XsollaLogin = 100,
    ProvideRewardRequest,
    RewardPickedUp
}
