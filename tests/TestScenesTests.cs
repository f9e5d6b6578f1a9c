using System;
using System.Collections.Generic;
using System.Linq;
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

        static GameObject At(string name, Vector3 position, params Type[] with)
        {
            var go = new GameObject(name, with);
            go.transform.position = position;
            return go;
        }

        /// <summary>A camera 10 above the origin looking straight down, the mouse at the screen's centre.</summary>
        static Camera TopCamera()
        {
            var camera = At("Camera", new Vector3(0, 10, 0), typeof(Camera));
            camera.transform.rotation = Quaternion.Euler(90, 0, 0);
            camera.tag = "MainCamera";
            Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2);
            return camera.GetComponent<Camera>();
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

        static VFXSet Set(GameObject self = null, GameObject muzzle = null, GameObject projectile = null, GameObject explosion = null)
        {
            return new VFXSet
            {
                SelfEffect = self, MuzzleEffect = muzzle, ProjectileEffect = projectile, ExplosionEffect = explosion,
                SelfSound = new AudioSetting(), MuzzleSound = new AudioSetting(), ProjectileSound = new AudioSetting(),
                BounceSound = new AudioSetting(), ExplosionSound = new AudioSetting(),
            };
        }

        [Fact]
        public void VFXTestingFiresItsEffectSetsOnTheMouseAndKeys()
        {
            var vfx = new GameObject("VFXTesting").AddComponent<VFXTesting>();
            vfx.Cam = TopCamera();
            vfx.Player = At("Player", new Vector3(-5, 0, 0)).transform;
            vfx.Turret = At("Turret", new Vector3(-5, 1, 0)).transform;
            vfx.FiringPos = At("FiringPos", new Vector3(-4, 1, 0)).transform;
            vfx.AudioSourceHolder = new GameObject("Audio").transform;
            At("Source", Vector3.zero, typeof(AudioSource)).transform.SetParent(vfx.AudioSourceHolder);
            vfx.LMB = Set(EngineLoop.CreatePrefab("Aura"), EngineLoop.CreatePrefab("Flash"), EngineLoop.CreatePrefab("Bolt"), EngineLoop.CreatePrefab("Boom"));
            vfx.LMB.SelfSound.Clip = vfx.LMB.ProjectileSound.Clip = new AudioClip();
            vfx.LMB.ProjectileDuration = 0.5f;
            vfx.RMB = Set(EngineLoop.CreatePrefab("Shield"));
            vfx.Shift = Set(EngineLoop.CreatePrefab("Dash"));
            vfx.Space = Set(muzzle: EngineLoop.CreatePrefab("Nova"));

            Input.Press(KeyCode.Mouse0);
            EngineLoop.Frames(2);
            Assert.Equal(90f, vfx.Turret.eulerAngles.y, 2);
            Assert.Equal(vfx.Player.position, GameObject.Find("Aura(Clone)").transform.position);
            Assert.Equal(vfx.FiringPos.position, GameObject.Find("Flash(Clone)").transform.position);
            var bolt = GameObject.Find("Bolt(Clone)").GetComponent<TestProjectile>();
            Assert.Equal(Vector3.right, bolt.Dir);
            Assert.True(bolt.GetComponent<AudioSource>().loop);
            EngineLoop.Frames(30);
            Assert.False(bolt);
            Assert.True(GameObject.Find("Boom(Clone)").transform.position.x > 0f);

            Input.Press(KeyCode.Mouse1);
            Input.Press(KeyCode.LeftShift);
            Input.Press(KeyCode.Space);
            EngineLoop.Frames(2);
            Assert.All(new[] { "Shield(Clone)", "Dash(Clone)", "Nova(Clone)" }, name => Assert.NotNull(GameObject.Find(name)));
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
            TopCamera();
            At("Ground", new Vector3(0, -0.5f, 0), typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(100, 1, 100);
            var walker = At("Agent", new Vector3(-5, 0, 0), typeof(NavMeshAgent)).AddComponent<AgentController>();
            walker.pointer = EngineLoop.CreatePrefab("Pointer");
            var agent = walker.GetComponent<NavMeshAgent>();
            EngineLoop.Frame();
            Input.Press(KeyCode.Mouse0);
            EngineLoop.Frames(2);
            Assert.Equal(Vector3.zero, GameObject.Find("Pointer(Clone)").transform.position);
            Assert.Equal(Vector3.zero, agent.destination);
            Assert.False(agent.isStopped);
            EngineLoop.Frames(75);
            Assert.Equal(Vector3.zero, walker.transform.position);
            Assert.True(agent.isStopped);
        }

        [Fact]
        public void MemoryLeakDetectorSnapshotsListTheObjectsThatGrew()
        {
            new GameObject("Detector").AddComponent<MemoryLeakDetector>().SnapshotAllowed = true;
            Input.Hold(KeyCode.RightShift);
            Input.Press(KeyCode.K);
            EngineLoop.Frames(2);
            Assert.Equal(new[] { "Log: Snapshot Taken" }, logs);
            new GameObject("Lamp", typeof(Light));
            new GameObject("Lamp", typeof(Light));
            Input.Press(KeyCode.K);
            EngineLoop.Frames(2);
            Assert.Contains("Log: Leaked: (Light): 2", logs);
            Assert.Contains("Log: Leaked: (GameObject): 2", logs);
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
