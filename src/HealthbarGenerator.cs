/*
 * Keeps an actor's health fraction in a networked float and shows it, together with a summon
 * lifetime timer, on a health bar that it spawns. The server computes the fraction, and every
 * instance copies the stored value into the fill image. Once generate is set and the actor has a
 * TanxController, Update spawns HealthbarPrefab, hooks up its images, colors it by team and
 * parents it under that controller's World Canvas. OnDestroy removes the spawned bar along with
 * the actor.
 */
using UnityEngine;
using UnityEngine.UI;
using PELDADOR.Networking2;

public class HealthbarGenerator : NetworkBehaviour
{
    public GameObject HealthbarPrefab;
    public Image HealthbarFill;
    public Image TimerFill;
    public GameObject AssignedHealthbarObject;
    public NFFloat HealthValue;
    /// <summary>
    /// Set in Start only for summons: the start time and the number of seconds until
    /// SummonExpiration.
    /// </summary>
    public float startTime = 0f;
    public float totalTime = 0f;

    public bool generate;
    public bool generated;
    private float scale = 0.014f;

    void Start()
    {
        var actor = GetComponent<Actor>();
        if(actor.IsSummon.Value)
        {
            startTime = Time.time;
            // Example: a summon expiring at time 40 that starts at 30 gets totalTime 10.
            totalTime = actor.SummonExpiration.Value - Time.time;
        }
    }

    // Update is called once per frame
    void Update()
    {
        var actor = GetComponent<Actor>();

        if(GetComponent<Attributes>().IsServer)
        {
            // Current health divided by maximum health, e.g. 30 / 120 = 0.25; only the side where
            // Attributes.IsServer is true writes it.
            HealthValue.Value = GetComponent<Attributes>().GetConsumableAttributeValue(CharacterAttribute.Health) / GetComponent<Attributes>().GetAttributeValue(CharacterAttribute.Health);
        }

        if (HealthbarFill)
        {
            HealthbarFill.fillAmount = HealthValue.Value;
        }
        if (actor.IsSummon.Value)
        {
            if(TimerFill)
            {
                // Remaining share of the lifetime: with totalTime 10, four seconds after start
                // gives (10 - 4) / 10 = 0.6.
                TimerFill.fillAmount = (totalTime - (Time.time - startTime))/totalTime;
            }
        }
        // The generated flag makes this setup run at most once per component.
        if (generate && !generated && GetComponent<Actor>().TanxController)
        {
            generated = true;
            AssignedHealthbarObject = Instantiate(HealthbarPrefab);
            HealthbarFill = AssignedHealthbarObject.transform.Find("Fill").GetComponent<Image>();
            var timerBackground = AssignedHealthbarObject.transform.Find("Timer Background").GetComponent<Image>();
            TimerFill = AssignedHealthbarObject.transform.Find("Timer Fill").GetComponent<Image>();
            timerBackground.enabled = actor.IsSummon.Value;
            TimerFill.enabled = actor.IsSummon.Value;
            HealthbarFill.color = GetComponent<Attributes>().Team.Value == 0 ? GlobalSettings.Instance.TeamOneHealthBarColor : GlobalSettings.Instance.TeamTwoHealthBarColor;
            // Giving the Healthbar this transform lets it follow the actor and destroy itself when
            // the actor dies.
            AssignedHealthbarObject.GetComponent<Healthbar>().target = transform;
            AssignedHealthbarObject.transform.SetParent(GetComponent<Actor>().TanxController.transform.Find("World Canvas"));
            AssignedHealthbarObject.transform.localScale = new Vector3(scale, scale, scale);
            AssignedHealthbarObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
            // Moves the whole bar onto the UI layer named after this context's game id.
            TanxContext.SetLayerRecursively(AssignedHealthbarObject, LayerMask.NameToLayer("UI" + GetComponent<Attributes>().TanxContext.GameId));
        }
    }

    protected override void OnDestroy()
    {
        if(AssignedHealthbarObject)
        {
            Destroy(AssignedHealthbarObject);
        }
        base.OnDestroy();
    }
}
