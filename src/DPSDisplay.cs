/*
 * Debug damage-per-second meter, found through a lazily cached singleton. Nothing happens while
 * Active is false; when it is true, T toggles time speed, and while CalculateDPS is on, elapsed
 * time is measured from StartTime and R resets. TotalDamageDealt is only cleared in this class.
 * OnGUI draws the negated rate in the top-left corner.
 */
using UnityEngine;

public class DPSDisplay : MonoBehaviour {

    static DPSDisplay _Instance;
    [HideInInspector]
    public bool Active = false;
    /// <summary>
    /// Determines whether or not to continue recording damage dealt. Also restarts damage recording if called true.
    /// </summary>
    [HideInInspector]
    public bool CalculateDPS
    {
        get
        {
            return _CalculateDPS;
        }
        set
        {
            // Setting the flag either way restarts the clock at the current time.
            StartTime = Time.time;
            _CalculateDPS = value;
        }
    }
    bool _CalculateDPS;
    [HideInInspector]
    public float TotalDamageDealt;
    [HideInInspector]
    public float TotalTimeElapsed;
    [HideInInspector]
    public float StartTime;

    /// <summary>
    /// The first DPSDisplay found in the scene is cached; if none exists, the search runs again on
    /// every access.
    /// </summary>
    public static DPSDisplay Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = GameObject.FindObjectOfType<DPSDisplay>();
            }
            return _Instance;
        }
    }

    void Update()
    {
        
        if (Active)
        {
            if (Input.GetKeyDown(KeyCode.T))
            {
                ToggleSpeedTime();
            }
        }
        else
        {
            return;
        }

        if (CalculateDPS)
        {
            // Elapsed time freezes while CalculateDPS is off, so GetDPS keeps using the last
            // measured span.
            TotalTimeElapsed = Time.time - StartTime;
            if (Input.GetKeyDown(KeyCode.R))
            {
                ResetDPS();
            }
        }


    }
    /// <summary>
    /// Get the current DPS from all recorded damage.
    /// </summary>
    public float GetDPS()
    {
        return TotalDamageDealt / TotalTimeElapsed;
    }
    /// <summary>
    /// Resets all DPS tracking and turns it off.
    /// </summary>
    public void ResetDPS()
    {
        CalculateDPS = false;
        TotalDamageDealt = 0;
    }

    public void ToggleSpeedTime()
    {
        // Any time scale other than 1 goes back to 1, and 1 becomes 5.
        Time.timeScale = Time.timeScale == 1 ? 5 : 1;
    }

    void OnGUI ()
    {
        if(Active)
        {
            int fontSize;
            int screenWidth;
            int screenHeight;

            screenWidth = Screen.width;
            screenHeight = Screen.height;

            GUIStyle style = new GUIStyle();

            // Label height and font size are 2% of screen height by integer division, so 1080
            // pixels gives 21.
            Rect rect = new Rect(0, 15, screenWidth, screenHeight * 2 / 100);

            style.alignment = TextAnchor.UpperLeft;
            fontSize = screenHeight * 2 / 100;
            style.fontSize = fontSize;
            style.normal.textColor = Color.white;

            // The rate is negated, so negative damage totals print as positive DPS.
            float dps = -1f * GetDPS();

            string text = "DPS: " + dps.ToString("F1");


            GUI.Label(rect, text, style);
        }
    }
}
