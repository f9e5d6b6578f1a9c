using System.IO;
using System.Linq;
using Host;
using PELDADOR.Networking2.Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ExampleSceneTests : EngineTest
    {
        [Fact]
        public void StartGameCreatesThePlayerMapAndProjectileAndTheInputMovesAndDestroysThePlayer()
        {
            Scene.Load(example: true, steam: false);
            EngineLoop.Frames(2);
            Commands.Execute("click Start Game", TextWriter.Null);
            var context = Object.FindObjectOfType<ExampleContext>();
            Assert.NotNull(context.ThePlayer);
            var map = Object.FindObjectOfType<PELDADOR.Networking2.Example.Map>();
            Assert.Equal(2, map.transform.childCount);
            Assert.NotNull(Object.FindObjectOfType<PELDADOR.Networking2.Example.Projectile>());

            Input.Hold(KeyCode.W);
            EngineLoop.Frames(50);
            Input.Release(KeyCode.W);
            EngineLoop.Frames(1);
            var position = context.ThePlayer.GetComponent<PELDADOR.Networking2.Example.PositionSync>().position.Value;
            Assert.Equal(1f, position.z, 2);
            Assert.Equal(Time.fixedTime, context.timer.Value);
            var camera = context.GameStart.cameras[0].transform.position;
            Assert.True(camera == new Vector3(position.x, 10f, position.z), camera.ToString());

            Input.Press(KeyCode.Mouse1);
            EngineLoop.Frames(2);
            Assert.False(context.ThePlayer);
        }
    }
}
