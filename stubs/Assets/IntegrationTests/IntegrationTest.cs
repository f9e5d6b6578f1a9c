// Stand-in for Unity Test Tools' IntegrationTest: the attributes that describe a dynamic
// integration test, and Pass, which a test object calls to report success. Nothing runs tests
// here; Pass logs the result as the tool's runner would read it and keeps the passed object in
// `passed`, oldest first.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class IntegrationTest
{
    public static readonly List<GameObject> passed = new List<GameObject>();

    public static void Pass(GameObject go)
    {
        passed.Add(go);
        Debug.Log("IntegrationTest Pass: " + go.name);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DynamicTestAttribute : Attribute
    {
        public readonly string sceneName;
        public DynamicTestAttribute(string sceneName) { this.sceneName = sceneName; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExpectExceptionsAttribute : Attribute
    {
        public readonly bool succeedOnException;
        public readonly Type[] exceptionTypes;
        public ExpectExceptionsAttribute(bool succeedOnException, params Type[] exceptionTypes)
        {
            this.succeedOnException = succeedOnException;
            this.exceptionTypes = exceptionTypes;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SucceedWithAssertionsAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TimeoutAttribute : Attribute
    {
        public readonly float timeout;
        public TimeoutAttribute(float seconds) { timeout = seconds; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExcludePlatformAttribute : Attribute
    {
        public readonly RuntimePlatform[] platformsToExclude;
        public ExcludePlatformAttribute(params RuntimePlatform[] platformsToExclude) { this.platformsToExclude = platformsToExclude; }
    }
}
