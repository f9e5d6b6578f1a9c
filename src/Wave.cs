/*
 * One wave, defined as a list of enemy spawn entries.
 */
using UnityEngine;

[System.Serializable]
public class Wave {
    public EnemySpawn[] Enemies;
}
