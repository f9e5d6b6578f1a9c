// Stand-in for Unity Test Tools' IntegrationTest: the attributes that describe a dynamic
// integration test, and Pass, which a test object calls to report success. Nothing runs tests
// here; Pass logs the result as the tool's runner would read it.
using System;
using UnityEngine;

public static class IntegrationTest
{
    public static void Pass(GameObject go)
    {
        Debug.Log("IntegrationTest Pass: " + go.name);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DynamicTestAttribute : Attribute
    {
        public DynamicTestAttribute(string sceneName) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExpectExceptionsAttribute : Attribute
    {
        public ExpectExceptionsAttribute(bool succeedOnException, params Type[] exceptionTypes) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SucceedWithAssertionsAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TimeoutAttribute : Attribute
    {
        public TimeoutAttribute(float seconds) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExcludePlatformAttribute : Attribute
    {
        public ExcludePlatformAttribute(params RuntimePlatform[] platformsToExclude) { }
    }
}
