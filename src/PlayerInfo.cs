using PELDADOR.Networking2;
using UnityEngine;

/// <summary>
/// Shared between Server and Client.
/// Everything that is related to everything that has to do with the player. 
/// Team, what actors are ready, how much dosh do they have
/// </summary>
public class PlayerInfo : NetworkBehaviour
{
	public TanxContext TanxContext
	{
		get
		{
			return (TanxContext)Context;
		}
	}

	public NFInt Team;
    public NFInt ConnectionId;
    public NFString Name;
    public NFBool Disconnected;
    public NFBool Ready;
	public NFInt Credits;
	public NList<NF<CoreInstance>, CoreInstance> AvailableCores;
	public NList<NF<AvatarInstance>, AvatarInstance> AvailableAvatars;

    public NFInt SelectedAvatarIndex;

	public NList<NFInt, int> EquippedCoreIndexes;

    public AvatarInstance AvatarInstance => AvailableAvatars[SelectedAvatarIndex.Value].Value;

	public NList<NF<Stat>, Stat> StatList;

	//For unlocking cores and avatars on retry on the same planet to read the values
	public NList<NFInt, int> LastUnlockedMap;

	public NFBool TutorialComplete;

	public NFInt EndlessLevel;

	public NFBool GameCompleted;
	public NFBool IsHardcore;
	public NFBool DiedHardcore;

	public const float delay = 0.055f;

    public float correction;

    public float LastReceivedTime { get; set; }
    public NFFloat Time;

    public float TimeSinceLastReceivedTime => UnityEngine.Time.time - LastReceivedTime;

    public float EstimatedTime => Time.Value + TimeSinceLastReceivedTime;
    
    public float DelayedTime { get; set; }

    public float EstimatedDelayTime => DelayedTime + TimeSinceLastReceivedTime;
}
