/*
 * Shows the bonus messages the server sends. Instant ones appear at once where they happened;
 * queued ones take turns in the centre bonus display, each for DisplayTime seconds. A message that
 * has a clip of the same name in the AudioClipHolder queues it as its announcement. Nothing is
 * shown while GlobalSettings.DisableBonusDisplay is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BonusEventHolder : MonoBehaviour
{
    public TanxController TanxController;
    public List<BonusMessage> BonusMessageQueue = new List<BonusMessage>();
    public List<BonusMessage> InstantBonusMessages = new List<BonusMessage>();
    public float DisplayTime = 2f;

    float queuedMessageEnd;
    bool showingQueuedMessage;

    void Update()
    {
        if (!TanxController)
        {
            TanxController = GetComponentInParent<TanxController>();
        }
        if (!TanxController || GlobalSettings.Instance.DisableBonusDisplay)
        {
            BonusMessageQueue.Clear();
            InstantBonusMessages.Clear();
            return;
        }

        foreach (BonusMessage message in InstantBonusMessages)
        {
            TanxController.tanxContext.ExecuteTextEffectMessage(message.pos, message.bonusName, GetSubText(message), 0.85f);
            QueueAnnouncement(message);
        }
        InstantBonusMessages.Clear();

        if (Time.time < queuedMessageEnd)
        {
            return;
        }
        if (BonusMessageQueue.Count > 0)
        {
            BonusMessage message = BonusMessageQueue[0];
            BonusMessageQueue.RemoveAt(0);
            SetCenterText(message.bonusName, GetSubText(message));
            QueueAnnouncement(message);
            queuedMessageEnd = Time.time + DisplayTime;
            showingQueuedMessage = true;
        }
        else if (showingQueuedMessage)
        {
            SetCenterText("", "");
            showingQueuedMessage = false;
        }
    }

    string GetSubText(BonusMessage message)
    {
        return message.streak > 1 ? "x" + message.streak : "";
    }

    void SetCenterText(string title, string subText)
    {
        Transform centerBonusDetail = TanxController.playerOverlayUI.centerBonusDetail;
        centerBonusDetail.GetChild(0).GetComponent<Text>().text = title;
        centerBonusDetail.GetChild(1).GetComponent<Text>().text = subText;
    }

    void QueueAnnouncement(BonusMessage message)
    {
        if (AudioClipHolder.instance)
        {
            AudioClip clip = AudioClipHolder.instance.GetClip(message.bonusName);
            if (clip)
            {
                AudioClipHolder.instance.bonusAudioQueue.Enqueue(clip);
            }
        }
    }
}
