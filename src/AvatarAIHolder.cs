/*
 * Scene-wide registry of AI avatar assets, published through the static instance in Awake and
 * searched by first rarity name. GetAvatarAIPlanetIndex walks every planet's maps, wave sets,
 * waves and enemy spawns in order and returns the planet holding the first matching spawn.
 */
using UnityEngine;

public class AvatarAIHolder : MonoBehaviour {

    public static AvatarAIHolder instance;
    public AvatarAI[] Avatars;

    void Awake()
    {
        instance = this;
    }

    public AvatarAI GetAvatarAI (string avatarName)
    {
        foreach(AvatarAI avatar in Avatars)
        {
            // Only RarityNames[0] is compared, using ordinal string equality; the first match
            // wins, and null means none matched.
            if(avatar.RarityNames[0] == avatarName)
            {
                return avatar;
            }
        }
        return null;
    }

    public int GetAvatarAIPlanetIndex (string avatarName)
    {
        for (int i = 0; i < MapHolder.instance.planets.Length; i++)
        {
            foreach (Map map in MapHolder.instance.planets[i].Maps)
            {
                foreach (WaveSet set in map.WaveSets)
                {
                    foreach (Wave wave in set.Waves)
                    {
                        foreach (EnemySpawn spawn in wave.Enemies)
                        {
                            if (spawn.Avatar.RarityNames[0] == avatarName)
                            {
                                return i;
                            }
                        }
                    }
                }
            }
        }
        // Returns -1 when no wave on any planet spawns that avatar.
        return -1;
    }
}
