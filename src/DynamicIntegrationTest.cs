/*
 * Passes the test as soon as the component starts. The attributes set a one-second timeout,
 * expected exceptions and excluded platforms.
 */
using System;
using UnityEngine;

[IntegrationTest.DynamicTest("ExampleIntegrationTests")]
[IntegrationTest.ExpectExceptions(false, typeof(ArgumentException))]
[IntegrationTest.SucceedWithAssertions]
[IntegrationTest.Timeout(1)]
[IntegrationTest.ExcludePlatform(RuntimePlatform.Android, RuntimePlatform.LinuxPlayer)]
public class DynamicIntegrationTest : MonoBehaviour
{
	public void Start()
	{
		IntegrationTest.Pass(gameObject);
	}
}
