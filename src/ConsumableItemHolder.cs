/*
 * Shared lookup set in Awake: FindConsumableByName returns the first item whose name matches
 * exactly, case-sensitive, or null when none does.
 */
using UnityEngine;

public class ConsumableItemHolder : MonoBehaviour
{
    public static ConsumableItemHolder Instance;
    public ConsumableItem[] ConsumableItems;

    void Awake()
    {
        Instance = this;
    }

    // Find the consumable item by its name
    public ConsumableItem FindConsumableByName(string name)
    {
        foreach (ConsumableItem item in ConsumableItems)
        {
            if (item.name == name)
                return item;
        }

        return null;
    }
}
