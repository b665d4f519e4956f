/// <summary>
/// Shield kinds. The values are the shield codes the server uses: 1 attack, 2 spin, 3 gold.
/// </summary>
public enum DefendType
{
    None = 0,
    Attack = 1,
    Spin = 2,
    Gold = 3
}
