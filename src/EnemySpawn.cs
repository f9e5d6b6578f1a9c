/*
 * Serializable pairing of an AI avatar with a spawn index.
 */
using UnityEngine;

[System.Serializable]
public class EnemySpawn
{
    public AvatarAI Avatar = null;
    public int SpawnIndex = 0;
}
