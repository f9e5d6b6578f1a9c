using UnityEngine;

public class AvatarHolder : MonoBehaviour {

    public static AvatarHolder instance;
    public Avatar[] avatars = new Avatar[0];

    void Awake()
    {
        instance = this;
    }

    public Avatar GetAvatar(string guid)
    {
        foreach(Avatar avatar in avatars)
        {
            if(avatar.Guid == guid)
            {
                return avatar;
            }
        }
        return null;
    }

    // The avatar of the player's selected avatar instance
    public Avatar GetAvatar(PlayerInfo info)
    {
        AvatarInstance avatarInstance = info.AvatarInstance;
        if(avatarInstance == null)
        {
            return null;
        }
        return GetAvatar(avatarInstance.Guid);
    }
}
