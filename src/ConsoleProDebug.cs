/*
 * Logs a message followed by a second line holding a CPAPI command that names a filter or a
 * watched value; Clear does nothing.
 */
using UnityEngine;

public static class ConsoleProDebug
{
    public static void Clear()
    {

    }

    public static void LogToFilter(string inLog, string inFilterName)
    {
        Debug.Log(inLog + "\nCPAPI:{\"cmd\":\"Filter\" \"name\":\"" + inFilterName +"\"}");
    }

    public static void Watch(string inName, string inValue)
    {
        Debug.Log(inName + " : " + inValue + "\nCPAPI:{\"cmd\":\"Watch\" \"name\":\"" + inName + "\"}");
    }
}
