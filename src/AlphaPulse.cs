/*
 * Fades an Image and/or a CanvasGroup on the same object back and forth between minAlpha and
 * maxAlpha while pulsing is set, driving both from one shared time-based ping-pong value.
 * StartPulsing and StopPulsing flip the flag and reset both visuals to the faded-out state.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaPulse : MonoBehaviour {
    Image image;
    CanvasGroup cg;
    Color opaque;
    Color transparent;
	public float maxAlpha = 1.0f;
	public float minAlpha;
    public float speed = 1.0f;
	public bool autoStart;
	[HideInInspector]
	public bool pulsing;

	void Start(){
		pulsing = false;
		image = GetComponent<Image>();
        cg = GetComponent<CanvasGroup>();
        
        if (image) {
            // The image's RGB is captured once here, so while pulsing, any later colour change on
            // the image is overwritten.
            opaque = new Color(image.color.r, image.color.g, image.color.b, maxAlpha);
            transparent = new Color(opaque.r, opaque.g, opaque.b, minAlpha);
        } 
        
		if(autoStart){
			StartPulsing();
		}
	}

    void Update() {
        if (pulsing) {
            if (image) {
                // PingPong(Time.time * speed, 1) climbs from 0 to 1 and falls back, so with speed
                // 1 one fade out and back takes two seconds.
                image.color = Color.Lerp(opaque, transparent, Mathf.PingPong(Time.time * speed, 1));
            }

            if (cg) {
                cg.alpha = Mathf.Lerp(minAlpha, maxAlpha, Mathf.PingPong(Time.time * speed, 1));
            }
        }
    }
    
	public void StartPulsing(){
        if (image) {
            image.color = transparent;
        }

        if (cg) {
            cg.alpha = 0;
        }
        
        pulsing = true;
	}

	public void StopPulsing(){
		pulsing = false;

		if (image){
			image.color = transparent;
        }
        
        if (cg) {
            cg.alpha = 0;
        }
	}
}
