/*
 * Names preset parameter sections: All, plus wetness, glitter, translucency and snow.
 */
using UnityEngine;

public enum UBER_PresetParamSection
{
    All,
    Wetness,
    Glitter,
    Translucency,
    Snow
}
