using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using PELDADOR.Networking2;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Tests
{
    public class TestScenesTests : EngineTest
    {
        readonly List<string> logs = new List<string>();
        readonly Action<LogType, string> record;

        public TestScenesTests()
        {
            record = (type, text) => logs.Add(type + ": " + text);
            EngineLoop.Logged += record;
        }

        public override void Dispose()
        {
            EngineLoop.Logged -= record;
            base.Dispose();
        }

        [Fact]
        public void InterpolationAndServerTimeGiveTheDocumentedValues()
        {
            new GameObject("Tester", typeof(Tester));
            EngineLoop.Frame();
            Assert.DoesNotContain(logs, l => l.Contains("Test Failed"));

            var floats = new FloatInterpolater();
            floats.AddValue(0f, 0f);
            floats.AddValue(10f, 1f);
            Assert.Equal(2.5f, floats.Iterpolate(0.25f));
            var ints = new IntInterpolater();
            ints.AddValue(0, 0f);
            ints.AddValue(10, 1f);
            Assert.Equal(new[] { 0, 10 }, new[] { ints.Iterpolate(0.4f), ints.Iterpolate(0.6f) });
            var turns = new QuaternionInterpolater();
            turns.AddValue(Quaternion.identity, 0f);
            turns.AddValue(Quaternion.Euler(0, 90, 0), 1f);
            Assert.Equal(45f, turns.Iterpolate(0.5f).eulerAngles.y, 2);

            var clock = new ServerTimeCalculator();
            clock.ReceiveTime(10f);
            EngineLoop.Frames(25);
            Assert.Equal(new[] { 10.5f, 10.375f, 10.5f }, new[] { clock.ServerTime, clock.DelayedServerTime, clock.SmoothedServerTime }.Select(t => (float)Math.Round(t, 3)));
            clock.ReceiveTime(10.3f);
            Assert.Equal(10.3f, clock.SmoothedServerTime, 3);
            EngineLoop.Frames(25);
            clock.ReceiveTime(10.9f);
            Assert.Equal(10.8f, clock.SmoothedServerTime, 3);
            Assert.Equal(10.9f, clock.ServerTime, 3);
            clock.Update(2f);
            Assert.Equal(10.81f, clock.SmoothedServerTime, 3);
        }

        [Fact]
        public void ByteBufferSelfTestPassesAndAllocationScenesRunFrames()
        {
            new GameObject("GlobalSettings", typeof(GlobalSettings));
            new GameObject("DPSDisplay", typeof(DPSDisplay));
            new GameObject("MemoryTest", typeof(MemoryTest));
            var tester = new GameObject("AllocationTester").AddComponent<AllocationTester>();
            new GameObject("TestingAllocation").AddComponent<TestingAllocation>().TestAllocation = true;
            EngineLoop.Frames(3);
            Assert.Contains("Log: Tests Finished", logs);
            Assert.DoesNotContain(logs, l => l.StartsWith("Error") || l.StartsWith("Exception"));
            Assert.Equal(9999, tester.field.Value);
            Assert.Equal(Vector3.one * 30000, UnityEngine.Object.FindObjectOfType<TestingContext>().TestAllocater.something.Value);
        }

        [Fact]
        public void TextMangerShowsTheNextObjectOnEachTPress()
        {
            var texts = new[] { new GameObject("Text0"), new GameObject("Text1"), new GameObject("Text2") };
            new GameObject("Texts").AddComponent<TextManger>().TextObjs = texts;
            foreach (var shown in new[] { new[] { false, true, false }, new[] { false, false, true }, new[] { false, false, false } })
            {
                Input.Press(KeyCode.T);
                EngineLoop.Frames(2);
                Assert.Equal(shown, texts.Select(t => t.activeSelf));
            }
        }

        static int Count(string name) { return UnityEngine.Object.FindObjectsOfType<GameObject>().Count(g => g.name == name); }

        [Fact]
        public void VFXTestingFiresItsEffectSetsOnTheMouseAndKeys()
        {
            Scene.Load(false, false, "VFXTesting");
            var vfx = UnityEngine.Object.FindObjectOfType<VFXTesting>();
            vfx.Player.position = new Vector3(-5, 0, 0);
            vfx.Turret.position = new Vector3(-5, 1, 0);
            vfx.FiringPos.position = new Vector3(-4, 1, 0);
            Do("mouse 960 540", "press Mouse0", "wait 2");
            Assert.Empty(logs);
            Assert.Equal(90f, vfx.Turret.eulerAngles.y, 2);
            Assert.Equal(vfx.Player.position, GameObject.Find("SelfEffect(Clone)").transform.position);
            Assert.Equal(vfx.FiringPos.position, GameObject.Find("MuzzleEffect(Clone)").transform.position);
            var bolt = GameObject.Find("ProjectileEffect(Clone)").GetComponent<TestProjectile>();
            Assert.Equal(Vector3.right, bolt.Dir);
            Assert.True(bolt.GetComponent<AudioSource>().loop);
            Do("wait 260");
            Assert.False(bolt);
            Assert.True(GameObject.Find("ExplosionEffect(Clone)").transform.position.x > 0f);

            Do("press Mouse1", "press LeftShift", "press Space", "wait 2");
            Assert.Equal(new[] { 4, 4, 3 }, new[] { "SelfEffect(Clone)", "MuzzleEffect(Clone)", "ProjectileEffect(Clone)" }.Select(Count));
            Assert.Empty(logs);
        }

        [Fact]
        public void FakePlayerSetsItsMovementDirectionAndClicks()
        {
            var tank = new GameObject("Tank", typeof(CharacterMovement));
            var bot = tank.AddComponent<FakePlayer>();
            var directions = new HashSet<Vector3>();
            var clicks = new HashSet<int>();
            for (int frame = 0; frame < 1500; frame++)
            {
                EngineLoop.Frame();
                directions.Add(tank.GetComponent<CharacterMovement>().FakeDirection);
                for (int i = 0; i < 4; i++)
                    if (bot.FakePlayerClicks[i]) { clicks.Add(i); bot.FakePlayerClicks[i] = false; }
            }
            Assert.True(directions.Count > 1);
            Assert.All(directions, d => Assert.True(d.y == 0 && Math.Abs(d.x) <= 1 && Math.Abs(d.z) <= 1 && d.x % 1 == 0 && d.z % 1 == 0, d.ToString()));
            Assert.Subset(new HashSet<int> { 0, 1, 3 }, clicks);
            Assert.NotEmpty(clicks);
        }

        [Fact]
        public void AgentControllerSendsItsAgentToTheClickedPointThroughThePortalPath()
        {
            Scene.Load(false, false, "AgentController");
            var walker = UnityEngine.Object.FindObjectOfType<AgentController>();
            walker.transform.position = new Vector3(-5, 0, 0);
            var agent = walker.GetComponent<NavMeshAgent>();
            Do("mouse 960 540", "wait 1", "press Mouse0", "wait 2");
            Assert.Equal(Vector3.zero, GameObject.Find("pointer(Clone)").transform.position);
            Assert.Equal(Vector3.zero, agent.destination);
            Assert.False(agent.isStopped);
            Do("wait 75");
            Assert.Equal(Vector3.zero, walker.transform.position);
            Assert.True(agent.isStopped);
        }

        [Fact]
        public void MemoryLeakDetectorSnapshotsListTheObjectsThatGrew()
        {
            Scene.Load(false, false, "MemoryLeakDetector");
            Do("set MemoryLeakDetector SnapshotAllowed true", "hold RightShift", "press K", "release RightShift", "wait 2");
            Assert.Equal(new[] { "Log: Snapshot Taken" }, logs);
            new GameObject("Lamp", typeof(Light));
            new GameObject("Lamp", typeof(Light));
            Do("hold RightShift", "press K", "wait 2");
            Assert.Contains("Log: Leaked: (Light): 2", logs);
            Assert.Contains("Log: Leaked: (GameObject): 2", logs);
        }

        [Fact]
        public void SimpleMoveMovesAlongTheDirectionSetInTheInspector()
        {
            Scene.Load(false, false, "SimpleMove");
            Do("set SimpleMove direction 1 0 0", "wait 50");
            Assert.Equal(1f, GameObject.Find("SimpleMove").transform.position.x, 3);
        }

        [Fact]
        public void IntegrationTestExamplesPassAndThrowTheirNestedException()
        {
            new GameObject("DynamicIntegrationTest", typeof(DynamicIntegrationTest));
            new GameObject("ThrowCustomException", typeof(ThrowCustomException));
            EngineLoop.Frame();
            Assert.Contains("Log: IntegrationTest Pass: DynamicIntegrationTest", logs);
            Assert.Contains(logs, l => l.StartsWith("Exception: ThrowCustomException+CustomException"));
        }
    }
}
