/*
 * Pairs a string field with a boolean flag that starts out false.
 */
using System.Net.NetworkInformation;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PELDADOR.Networking2;

public class PlayerSaveInitSet
{
    public string savaData;
    public bool initialized = false;
}
