/*
 * Throws a nested custom exception as soon as the component starts.
 */
using System;
using UnityEngine;

public class ThrowCustomException : MonoBehaviour
{
	class CustomException : Exception {}
	
	public void Start()
	{
		throw new CustomException();
	}
}
