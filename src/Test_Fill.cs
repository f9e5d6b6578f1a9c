using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A fill bar that glides: SetFill sets the amount the bar's Image moves to, at fillSpeed of the
/// whole bar per second (the damage bar trailing the health bar, the wave meter filling up).
/// Writing the Image's fillAmount directly is kept until the next SetFill.
/// </summary>
public class Test_Fill : MonoBehaviour
{
    public float targetAmt;
    public float fillSpeed = 0.5f;

    private Image image;
    private bool filling;

    public void SetFill(float amount)
    {
        targetAmt = amount;
        filling = true;
    }

    void Update()
    {
        if (!filling)
        {
            return;
        }
        if (!image)
        {
            image = GetComponent<Image>();
        }

        float target = Mathf.Clamp01(targetAmt);
        image.fillAmount = Mathf.MoveTowards(image.fillAmount, target, fillSpeed * Time.deltaTime);
        if (image.fillAmount == target)
        {
            filling = false;
        }
    }
}
