/*
 * Each frame moves this tooltip to the mouse. It converts the mouse position into the canvas's
 * local space through its world camera, shifts it 20 units left, and converts it back to world
 * space.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipWindow : MonoBehaviour
{
    public Text Title;
    public Text Description;
    public Text SubscriptionLeft;
    public Text SubscriptionRight;

    public Canvas Canvas;

    public Image Icon;



    // Update is called once per frame
    void Update()
    {
        Vector2 anchoredPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(Canvas.transform as RectTransform, Input.mousePosition, Canvas.worldCamera, out anchoredPos);

        Vector2 tweakPos = new Vector2(anchoredPos.x - 20, anchoredPos.y);

        transform.position = Canvas.transform.TransformPoint(tweakPos);
    }
}
