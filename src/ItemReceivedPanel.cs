/*
 * Queues received-item notices and shows them one at a time. Update takes the head of the queue
 * only while the panel animation is not playing, so each notice waits for the previous one to
 * finish. ShowNotification fills the panel from a core or an avatar, sets the sender line, then
 * plays the animation and the sound.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class ItemReceivedPanel : MonoBehaviour {
    public Text ItemName;
    public Image Icon;
    public Text Description;
    public Text SenderInfo;
    public List<ItemReceivedInfo> itemReceivedInfoQueue;
    public Animation anim;
    public AudioSource audioSource;

    // Use this for initialization
    void Start () {
        // Start replaces the list, so any entries added before Start runs are lost.
        itemReceivedInfoQueue = new List<ItemReceivedInfo>();
        anim = GetComponentInChildren<Animation>();
        audioSource = GetComponent<AudioSource>();
    }
	
	// Update is called once per frame
	void Update () {
		if(itemReceivedInfoQueue.Count > 0 && !anim.isPlaying)
        {
            ShowNotification(itemReceivedInfoQueue[0]);
            itemReceivedInfoQueue.RemoveAt(0);
        }
	}

    public void ShowNotification(ItemReceivedInfo info)
    {
        // A core takes precedence; otherwise avatarInstance must be set. Cores get an icon scale
        // of 0.85 and avatars 1.2.
        if (info.coreInstance != null)
        {
            ItemName.text = info.coreInstance.CoreName;
            Description.text = info.coreInstance.Core.CoreDescription;
            Icon.sprite = info.coreInstance.CoreIcon;
            Icon.transform.localScale = new Vector3(.85f, .85f, .85f);
        }
        else
        {
            ItemName.text = info.avatarInstance.AvatarName;
            Description.text = info.avatarInstance.Avatar.AvatarDescription;
            Icon.sprite = info.avatarInstance.AvatarIcon;
            Icon.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        }
        SenderInfo.text = "Sent by: \n" + info.senderName;

        anim.Play();
        audioSource.Play();
    }
}

public class ItemReceivedInfo
{
    public CoreInstance coreInstance;
    public AvatarInstance avatarInstance;
    public string senderName;
}
