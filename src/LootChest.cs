/*
 * Runs a loot chest from setup to close. Each frame until initialized, it moves every child onto
 * the game controller's layer, and it turns on the child renderers only once all of them match.
 * Opening plays a sound and the open animation and hides the open button. Half a second later it
 * shows the loot menu and has the controller generate loot from the current wave set. Closing
 * plays the close animation, hides the menu and deactivates the chest once the animation stops.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
public class LootChest : MonoBehaviour
{

    public Transform[] children;
    public PlayerOverlayUI playerOverlayUI;
    public Light chestLight;
    public WaveSet waveSetToLoot
    {
        // During the tutorial the training map's first wave set is looted; otherwise it is the
        // map's wave set at the controller's current index.
        get
        {
            if (playerOverlayUI.GameController.TutorialInProgress)
                return playerOverlayUI.GameController.TrainingMap.WaveSets[0];
            else
                return playerOverlayUI.GameController.map.WaveSets[playerOverlayUI.GameController.WaveSetIndex];
        }
    }
    public List<ItemVisual> LootItemVisuals;

    public AudioClip openSound;
    public bool Initialized;
    void Start()
    {
        // Passing true includes inactive children, so they are moved to the new layer as well.
        children = GetComponentsInChildren<Transform>(true);

    }
    private void Update()
    {
        if (!Initialized)
        {
            if (children.Where(tran => tran.gameObject.layer != playerOverlayUI.GameController.gameObject.layer).Any())
            {
                foreach (var c in children)
                {
                    c.gameObject.layer = playerOverlayUI.GameController.gameObject.layer;
                }
            }
            else
            {
                Initialized = true;
                foreach (var rend in GetComponentsInChildren<Renderer>())
                    rend.enabled = true;
            }
        }
    }
    public void OpenChest()
    {
        AudioClipHolder.instance.Play2DSound(openSound);
        GetComponent<Animation>().Play("openJ");
        playerOverlayUI.OpenChestBtn.SetActive(false);
        StartCoroutine(GenerateLoot());
    }
    public void CloseChest()
    {
        GetComponent<Animation>().Play("closeJ");
        playerOverlayUI.LootMenuFader.DeactivateCG(0f);
        StartCoroutine(WaitForClose());

    }
    IEnumerator GenerateLoot()
    {
        yield return new WaitForSeconds(.5f);
        playerOverlayUI.LootMenuFader.ActivateCG();
        
        playerOverlayUI.GameController.GenerateLoot(waveSetToLoot);

    }
    IEnumerator WaitForClose()
    {
        while (GetComponent<Animation>().isPlaying)
        {
            yield return new WaitForEndOfFrame();
        }
        gameObject.SetActive(false);
    }
}
