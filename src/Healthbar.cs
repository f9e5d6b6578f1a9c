/*
 * Keeps a world-space health bar next to its target and removes it when the target is gone or
 * dead. Start tilts the bar 60 degrees about X, measures the bar's own child renderers and scales
 * it from that size. Update then follows the target each frame, offset by the measured height and
 * depth.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Healthbar : MonoBehaviour
{
    public Transform target;
    private Canvas parentCanvas;
    private float sizeMod = 1;
    private float targetHeight;
    private float targetLength;

    // Use this for initialization
    void Start()
    {
        parentCanvas = transform.parent.GetComponent<Canvas>();
        transform.rotation = Quaternion.Euler(new Vector3(60, 0, 0));

        // Starts from a 1 by 1 by 1 box at the bar's position, so the bounds are never smaller
        // than that, even with no renderers.
        var bounds = new Bounds(transform.position, Vector3.one);
        var renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            bounds.Encapsulate(renderer.bounds);
        }

        targetHeight = bounds.max.y - bounds.min.y;
        targetLength = bounds.max.z - bounds.min.z;
        // Example: height 1.2 and depth 1.8 give (1.2 + 1.8) / 1.5 = 2; any result below 1 is
        // raised to 1, so the bar is never shrunk.
        sizeMod = (targetHeight + targetLength) / 1.5f;
        if(sizeMod < 1)
        {
            sizeMod = 1f;
        }
        transform.localScale *= sizeMod;
    }

    // Update is called once per frame
    void Update()
    {
        // A missing or destroyed target removes the bar at once.
        if (!target)
        {
            Destroy(gameObject);
            return;
        }

        // Looks up the target's Attributes every frame; a dead target also removes the bar.
        if (target.GetComponent<Attributes>().Died.Value)
        {
            Destroy(gameObject);
        }

        if (target)
        {
            transform.position = new Vector3(target.transform.position.x, target.transform.position.y + targetHeight * 1f, target.transform.position.z + targetLength * 1f);
        }
    }
}
