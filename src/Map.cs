/*
 * Holds one map's settings, all set in the inspector: display name, artwork, normal and final-wave
 * music, spawn holders, navigation surfaces, teleport beacons and wave sets.
 */
using System;
using PELDADOR.Networking2;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Serializable so both team spawn holders are edited inside Map as one field.
/// </summary>
[Serializable]
public class BrawlSpawns
{
    public Transform Team1SpawnHolder;
    public Transform Team2SpawnHolder;
}

[RequireComponent(typeof(NetworkBehaviour))]
public class Map : NetworkBehaviour
{
    [Header("General")]
    public string Name;
    public Sprite Thumbnail;
    public Sprite LevelBackground;
    public AudioClip NormalMusic;
    public AudioClip FinalWaveMusic;
    public Transform SpawnPointHolder;
    public Transform PlayerSpawnPointHolder;
    public BrawlSpawns BrawlSpawnPoints;
    public Transform ConsumableSpawnPoints;
    public NavMeshSurface[] navMeshSurfaces;
    public Transform[] teleportBeacons;

    [Header("Wave Sets")]
    public WaveSet[] WaveSets;
}
