using System.Collections.Generic;
using System.IO;
using UnityEngine;
using PELDADOR.Networking2;

[System.Serializable]
public class AvatarSet
{
    /// <summary>
    /// The Guid of the Avatar
    /// </summary>
    public string Guid;
    /// <summary>
    /// This is the index of which Rarity the avatar is (0: Basic, 1: Common, 2: Rare, 3: Epic, 4: Legendary)
    /// </summary>
    public int RarityIndex;
    /// <summary>
    /// Gives you the list of the enhancements levels (0: HP, 1: Defense, 2: Cores)
    /// </summary>
    public List<int> AvatarEnhancementLevels;
    /// <summary>
    /// Multiplier value for your Avatar's HP (i.e. 1 means 100% HP, 2 means 200% HP...)
    /// </summary>
    public float AvatarHealthMod;
    /// <summary>
    /// Multiplier value for your Avatar's Damage (i.e. 1 means 100% DMG, 2 means 200% DMG...)
    /// </summary>
    public float AvatarDamageMod;
}

[System.Serializable]
public class CoreSet
{
    /// <summary>
    /// The Guid of the Core
    /// </summary>
    public string Guid;
    /// <summary>
    /// This is the index of which Rarity the core is (0: Basic, 1: Common, 2: Rare, 3: Epic, 4: Legendary)
    /// </summary>
    public int RarityIndex;
    /// <summary>
    /// Gives you the list of the enhancements levels (0: Damage Cores fired, 1: Recharge Time, 2: Cooldown Cores)
    /// </summary>
    public List<int> CoreEnhancementLevels;
    /// <summary>
    /// Multiplier value for your Core's Damage (i.e. 1 means 100% DMG, 2 means 200% DMG...)
    /// </summary>
    public float CoreDamageMod;
}

/// <summary>
/// This class is used for saving your data to a file, whether it contains the uncollected rewards from a Tournament/Achievment or your current player data. 
/// </summary>
[System.Serializable]
public class PlayerSave
{
    /// <summary>
    /// The version number of the game. For logging purposes
    /// </summary>
    public string Version;
    /// <summary>
    /// Your Player Name
    /// </summary>
    public string PlayerName;
    /// <summary>
    /// The list of Avatars
    /// </summary>
    public List<AvatarSet> Avatars;
    /// <summary>
    /// The list of Cores
    /// </summary>
    public List<CoreSet> Cores;
    /// <summary>
    /// List of currently equipped Core Indexes
    /// </summary>
    public List<int> EquippedCoreIndexes;
    /// <summary>
    /// Your current amount of credits
    /// </summary>
    public int Credits;
    /// <summary>
    /// The AvatarSet of the Avatar you are currently wearing
    /// </summary>
    public AvatarSet SelectedAvatar;
    /// <summary>
    /// The array of Last Unlocked maps (0: Max Map Difficulty reached)
    /// </summary>
    public int[] LastUnlockedMap;
    /// <summary>
    /// Check to see if you have completed the Tutorial
    /// <para>False: You have NOT completed the Tutorial</para>
    /// <para>True: You HAVE completed the Tutorial</para>
    /// </summary>
    public bool TutorialComplete;
    /// <summary>
    /// Index of the save file you are playing. Save file is unique to your profile. 
    /// </summary>
    public int SaveIndex;
    /// <summary>
    /// Check to see if you have unlocked Hardcore Mode
    /// <para>False: You have NOT unlocked Hardcore Mode. You are still able to toggle</para>
    /// <para>True: You have unlocked Hardcore Mode. You NO LONGER HAVE THE OPTION TO TOGGLE IT OFF</para>
    /// </summary>
    public bool IsHardcore;
    /// <summary>
    /// If you choose Hardcore Mode, this is your game over check
    /// <para>False: You have NOT lost.</para>
    /// <para>True: You HAVE lost your file.</para>
    /// </summary>
    public bool DiedHardcore;
    /// <summary>
    /// You are required to beat the tutorial before you can go into endless.
    /// <para>This stores the round you are on in endless</para>
    /// </summary>
    public int EndlessLevel;
    /// <summary>
    /// Done after the final boss battle of Easy, Medium and/or Hard
    /// <para>False: You HAVE NOT completed the main game</para>
    /// <para>True: You HAVE completed the main game</para>
    /// </summary>
    public bool GameCompleted;

    /// <summary>
    /// Creates a new save file by passing in the context,
    /// </summary>
    /// <param name="context"></param>
    /// <param name="profileName"></param>
    /// <param name="difficultyIndex"></param>
    /// <param name="isHardcore"></param>
    public static void CreateNewSave(TanxContext context, string profileName, int difficultyIndex, bool isHardcore)
    {
        PlayerSave newSave = new PlayerSave
        {
            PlayerName = profileName,
            Avatars = new List<AvatarSet>(),
            Cores = new List<CoreSet>(),
            EquippedCoreIndexes = new List<int>(),
            Version = "v" + Application.version,
            LastUnlockedMap = TanxController.CreateMapArray(difficultyIndex, 0, 0),
            Credits = 0,
            TutorialComplete = false,
            EndlessLevel = 0,
            GameCompleted = false,
            DiedHardcore = false
        };

        uint firstInstanceId = context.NextCreatingId;
        foreach (Avatar a in GlobalSettings.Instance.startingAvatars)
        {
            newSave.Avatars.Add(ConvertToAvatarSet(context.CreateAvatarInstance(a.Guid, ItemRarity.Basic)));
        }
        foreach (Core c in GlobalSettings.Instance.startingCores)
        {
            newSave.Cores.Add(ConvertToCoreSet(context.CreateCoreInstance(c.Guid, ItemRarity.Basic)));
        }
        for (uint id = firstInstanceId; id < context.NextCreatingId; id++) { context.RemoveObject(id); }
        newSave.SelectedAvatar = newSave.Avatars[0];
        newSave.IsHardcore = isHardcore;

        // Add new Save File and get their index
        int saveIndex = -1;
        for (int i = 0; i < 10; i++)
        {
            var fileName = GetSaveFileName(i);
            if (!File.Exists(Application.persistentDataPath + "/" + fileName))
            {
                newSave.SaveIndex = i;
                context.playerSaves.Add(newSave);
                saveIndex = i;
                break;
            }
        }
        if (saveIndex == -1) { return; }

        File.WriteAllText(Application.persistentDataPath + "/" + GetSaveFileName(saveIndex), JsonUtility.ToJson(newSave, true));
    }

    /// <summary>
    /// Deletes your save file
    /// </summary>
    /// <param name="context"></param>
    /// <param name="saveIndex"></param>
    public static void DeleteSaveFile(TanxContext context, int saveIndex)
    {
        File.Delete(Application.persistentDataPath + "/" + GetSaveFileName(saveIndex));
    }

    /// <summary>
    /// Saves all data to a JSON file
    /// </summary>
    /// <param name="playerInfo"></param>
    public static void Save(PlayerInfo playerInfo)
    {
        if (GlobalSettings.Instance.DisableSaving) { return; }
        PlayerSave save = new PlayerSave();

        save.PlayerName = playerInfo.Name.Value;
        save.Avatars = new List<AvatarSet>();
        save.Cores = new List<CoreSet>();
        save.EquippedCoreIndexes = new List<int>();
        save.Version = "v" + Application.version;
        save.EndlessLevel = playerInfo.EndlessLevel.Value;
        save.GameCompleted = playerInfo.GameCompleted.Value;
        save.IsHardcore = playerInfo.IsHardcore.Value;
        save.DiedHardcore = playerInfo.DiedHardcore.Value;

        foreach (NF<AvatarInstance> avatar in playerInfo.AvailableAvatars)
        {
            save.Avatars.Add(ConvertToAvatarSet(avatar.Value));
        }

        foreach (NF<CoreInstance> core in playerInfo.AvailableCores)
        {
            save.Cores.Add(ConvertToCoreSet(core.Value));
        }

        foreach (NFInt coreIndex in playerInfo.EquippedCoreIndexes)
        {
            save.EquippedCoreIndexes.Add(coreIndex.Value);
        }

        save.SelectedAvatar = ConvertToAvatarSet(playerInfo.AvailableAvatars[playerInfo.SelectedAvatarIndex.Value].Value);
        save.Credits = playerInfo.Credits.Value;
        save.LastUnlockedMap = TanxController.CreateMapArray(playerInfo.LastUnlockedMap[0].Value, playerInfo.LastUnlockedMap[1].Value, playerInfo.LastUnlockedMap[2].Value);
        save.TutorialComplete = playerInfo.TutorialComplete.Value;

        File.WriteAllText(Application.persistentDataPath + "/" + GetSaveFileName(playerInfo.TanxContext.selectedSaveIndex), JsonUtility.ToJson(save, true));
    }

    private static string GetSaveFileName(int saveId)
    {
        string filename = "playerData";
        if (saveId > 0)
        {
            filename += "-" + (saveId + 1);
        }
        filename += ".json";
        return filename;
    }

    public static List<PlayerSave> GetPlayerSaves()
    {
        List<PlayerSave> saves = new List<PlayerSave>();
        for (int i = 0; i < 10; i++)
        {
            var fileName = GetSaveFileName(i);

            if (File.Exists(Application.persistentDataPath + "/" + fileName))
            {
                PlayerSave tmpSave = GetPlayerSaveFromString(File.ReadAllText(Application.persistentDataPath + "/" + fileName));
                if (tmpSave == null) { continue; }
                if (tmpSave.DiedHardcore)
                {
                    File.Delete(Application.persistentDataPath + "/" + fileName);
                }
                else
                {
                    tmpSave.SaveIndex = i;
                    saves.Add(tmpSave);
                }
            }
        }

        return saves;
    }

    public static void Load(int saveId, PlayerInfo playerInfo)
    {
        var fileName = GetSaveFileName(saveId);
        if (File.Exists(Application.persistentDataPath + "/" + fileName))
        {
            PlayerSave save = GetPlayerSaveFromString(File.ReadAllText(Application.persistentDataPath + "/" + fileName));

            if (save == null) { return; }

            UpdatePlayerInfo(playerInfo, save);
        }
    }
    
    public static PlayerSave GetPlayerSaveFromString(string saveData)
    {
        PlayerSave save = null;
        try
        {
            save = JsonUtility.FromJson<PlayerSave>(saveData);
        }
        catch (System.Exception e)
        {
            Debug.Log("Corrupted Save File");
            Debug.Log(e.Message);
            Debug.Log(e.StackTrace);
        }

        return save;
    }

    /// <summary>
    /// Takes in PlayerInfo and PlayerSave to update the PlayerInfo
    /// </summary>
    /// <param name="info"></param>
    /// <param name="save"></param>
    public static void UpdatePlayerInfo(PlayerInfo info, PlayerSave save)
    {
        info.AvailableAvatars.Clear();
        info.AvailableCores.Clear();

        if (save.EquippedCoreIndexes.Count < 4)
        {
            for(int i = 0; i < 4; i++)
            {
                info.EquippedCoreIndexes[i].Value = -1;
            }
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                info.EquippedCoreIndexes[i].Value = save.EquippedCoreIndexes[i];
            }
        }

        foreach (CoreSet core in save.Cores)
        {
            if (CheckForItemGuid(core.Guid))
            {
                CoreInstance newCore = ((TanxContext)info.Context).CreateCoreInstance(core.Guid, (ItemRarity)core.RarityIndex);
                newCore.CoreDamageMod.Value = core.CoreDamageMod;
                newCore.EnhancementLevels.Clear();
                for (int i = 0; i < core.CoreEnhancementLevels.Count; i++)
                {
                    newCore.EnhancementLevels.Add(core.CoreEnhancementLevels[i]);
                }

                info.AvailableCores.Add(newCore);
            }
        }

        foreach (AvatarSet avatar in save.Avatars)
        {
            if (CheckForItemGuid(avatar.Guid))
            {
                AvatarInstance newAvatar = ((TanxContext)info.Context).CreateAvatarInstance(avatar.Guid, (ItemRarity)avatar.RarityIndex);
                newAvatar.AvatarDamageMod.Value = avatar.AvatarDamageMod;
                newAvatar.AvatarHealthMod.Value = avatar.AvatarHealthMod;
                newAvatar.EnhancementLevels.Clear();
                for (int i = 0; i < avatar.AvatarEnhancementLevels.Count; i++)
                {
                    newAvatar.EnhancementLevels.Add(avatar.AvatarEnhancementLevels[i]);
                }

                info.AvailableAvatars.Add(newAvatar);
            }
        }

        info.Name.Value = save.PlayerName;
        info.Credits.Value = save.Credits;
        info.SelectedAvatarIndex.Value = FindAvatarIndex(info, save.SelectedAvatar);
        info.EndlessLevel.Value = save.EndlessLevel;
        info.GameCompleted.Value = save.GameCompleted;
        info.IsHardcore.Value = save.IsHardcore;
        info.DiedHardcore.Value = save.DiedHardcore;

        for (int i = 0; i < 3; i++)
        {
            info.LastUnlockedMap[i].Value = save.LastUnlockedMap[i];
        }

        info.TutorialComplete.Value = save.TutorialComplete;

        StaticFunctions.CheckForNullSlots(info);
    }

    /// <summary>
    /// Changes the CoreInstance into a serializable class: CoreSet
    /// <para>To be used when you need to save data</para>
    /// </summary>
    /// <param name="coreInstance"></param>
    /// <returns></returns>
    public static CoreSet ConvertToCoreSet(CoreInstance coreInstance)
    {
        CoreSet newSet = new CoreSet()
        {
            Guid = coreInstance.Guid,
            RarityIndex = (int)coreInstance.Rarity,
            CoreEnhancementLevels = new List<int>()
        };

        for (int i = 0; i < 3; i++)
        {
            newSet.CoreEnhancementLevels.Add(coreInstance.EnhancementLevels[i].Value);
        }

        newSet.CoreDamageMod = coreInstance.CoreDamageMod.Value;

        return newSet;
    }

    /// <summary>
    /// Changes the AvatarInstance into a serializable class: AvatarSet
    /// <para>To be used when you need to save data</para>
    /// </summary>
    /// <param name="avatarInstance"></param>
    /// <returns></returns>
    public static AvatarSet ConvertToAvatarSet(AvatarInstance avatarInstance)
    {
        AvatarSet newSet = new AvatarSet();
        newSet.AvatarEnhancementLevels = new List<int>();
        newSet.Guid = avatarInstance.Avatar.Guid;
        newSet.RarityIndex = (int)avatarInstance.Rarity;

        for (int i = 0; i < avatarInstance.EnhancementLevels.Count.Value; i++)
        {
            newSet.AvatarEnhancementLevels.Add(avatarInstance.EnhancementLevels[i].Value);
        }

        newSet.AvatarHealthMod = avatarInstance.AvatarHealthMod.Value;
        newSet.AvatarDamageMod = avatarInstance.AvatarDamageMod.Value;

        return newSet;
    }

    /// <summary>
    /// Finds the index of the core in your inventory from an inputted CoreSet
    /// <para>Index will be -1 if not found</para>
    /// </summary>
    /// <param name="info"></param>
    /// <param name="coreSet"></param>
    /// <returns></returns>
    public static int FindCoreIndex(PlayerInfo info, CoreSet coreSet)
    {
        foreach (NF<CoreInstance> core in info.AvailableCores)
        {
            CoreInstance infoCore = core.Value;
            if (infoCore.Guid == coreSet.Guid && (int)infoCore.Rarity == coreSet.RarityIndex)
            {
                bool isMatched = true;
                for (int j = 0; j < 3; j++)
                {
                    if (infoCore.EnhancementLevels[j].Value != coreSet.CoreEnhancementLevels[j])
                    {
                        isMatched = false;
                        break;
                    }
                }
                if (isMatched)
                {
                    return info.AvailableCores.IndexOf(core.Value);
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Finds the index of the avatar in your inventory from the avatarSet
    /// <para>Returns 0 if not found</para>
    /// </summary>
    /// <param name="info"></param>
    /// <param name="avatarSet"></param>
    /// <returns></returns>
    public static int FindAvatarIndex(PlayerInfo info, AvatarSet avatarSet)
    {
        foreach (NF<AvatarInstance> avatar in info.AvailableAvatars)
        {
            AvatarInstance infoAvatar = avatar.Value;
            if (infoAvatar.Guid == avatarSet.Guid && (int)infoAvatar.Rarity == avatarSet.RarityIndex)
            {
                bool isMatched = true;
                for (int j = 0; j < 3; j++)
                {
                    if (infoAvatar.EnhancementLevels[j].Value != avatarSet.AvatarEnhancementLevels[j])
                    {
                        isMatched = false;
                        break;
                    }
                }
                if (isMatched)
                {
                    return info.AvailableAvatars.IndexOf(avatar.Value);
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Checks to see if either the core or avatar exists given a guid
    /// </summary>
    /// <param name="guid"></param>
    /// <returns></returns>
    public static bool CheckForItemGuid(string guid)
    {
        foreach (Core c in CoreHolder.instance.cores)
        {
            if (c.Guid == guid)
            {
                return true;
            }
        }
        foreach (Avatar a in AvatarHolder.instance.avatars)
        {
            if (a.Guid == guid)
            {
                return true;
            }
        }
        return false;
    }
}
