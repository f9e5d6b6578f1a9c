/*
 * Context whose SetUp creates the TestAllocater through New, giving the allocation test its
 * target.
 */
using UnityEngine;
using PELDADOR.Networking2;

public class TestingContext : Context
{

    public TestAllocater TestAllocater;

    public override void SetUp()
    {
        TestAllocater = New<TestAllocater>();
    }
}
