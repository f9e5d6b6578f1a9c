using UnityEngine;

/// <summary>
/// Editor-creatable asset grouping a planet's name with its maps.
/// </summary>
[CreateAssetMenu(fileName = "defaultPlanet")]
public class Planet : ScriptableObject
{
    public string PlanetName;
    public Map[] Maps;
}
