using UnityEngine;

[CreateAssetMenu(fileName = "defaultCore")]
public class Core : Item {

    [Header("Core Settings")]
    public string CoreDescription;
    public CoreType CoreType;
    public ActionInfo BaseActionInfo;
    public bool OnlyUsableByAI;

    [Header("Core Visuals")]
    public Sprite[] CoreIcons = new Sprite[0];
    public AudioVisualSet[] AudioVisualSets = new AudioVisualSet[0]; //one per rarity, in the order of Rarities

    //Enhancements vars (at most 3, one per CoreInstance enhancement level)
    public Enhancement[] Enhancements = new Enhancement[0];

    public int[] BrawlEnhancements = new int[0];
}
