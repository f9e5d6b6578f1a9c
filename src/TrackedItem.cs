/// <summary>
/// Pairs an item index with enhancement and level pairs that trigger it.
/// </summary>
public class TrackedItem
{
    // Which item
    public int itemIndex;

    // Enhancement-Level Pairs to trigger.
    // Declared like: new int[]{ 0, 1, 0, 2 } => Enhancement 0 = 1, Enhancement 2 = 2.
    public int[] upgrades;
}
