using System;
using Host;
using PELDADOR.Networking2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class EffectsTests : EngineTest
    {
        static T Make<T>(string name, params Type[] with) where T : Component
        {
            var go = new GameObject(name, with);
            return go.AddComponent<T>();
        }

        [Fact]
        public void ScreenShakerOffsetsTheRigCameraForTheShakeAndPutsItBack()
        {
            Scene.Load(example: true, steam: false);
            var start = new Vector3(0, 1, -2);
            UnityEngine.Object.FindObjectOfType<GameStart>().DefaultCamera.transform.GetChild(0).localPosition = start;
            EngineLoop.Frames(2);
            var camera = UnityEngine.Object.FindObjectOfType<GameStart>().cameras[0].transform;
            camera.GetComponent<ScreenShaker>().Shake(0.2f);
            EngineLoop.Frames(9);
            Assert.True(camera.localPosition != start && (camera.localPosition - start).magnitude <= 0.2f, camera.localPosition.ToString());
            EngineLoop.Frames(3);
            Assert.Equal(start, camera.localPosition);
        }

        [Fact]
        public void LightsSetTheirIntensityOverTime()
        {
            var fader = Make<LightFader>("Fader", typeof(Light));
            var faded = fader.GetComponent<Light>();
            var flicker = Make<LightFlicker>("Flicker", typeof(Light));
            var flickered = flicker.GetComponent<Light>();
            flickered.intensity = 2f;
            var curves = Make<ExplosionsLightCurves>("Curves", typeof(Light));
            curves.GraphTimeMultiplier = 2f;
            curves.GraphIntensityMultiplier = 4f;
            var curved = curves.GetComponent<Light>();

            EngineLoop.Frame();
            Assert.Equal(0.94f, faded.intensity, 4);
            Assert.Equal(0f, flickered.intensity);
            EngineLoop.Frames(10);
            Assert.Equal(0.34f, faded.intensity, 4);
            Assert.Equal(0.04f, flickered.intensity, 4);
            EngineLoop.Frames(39);
            Assert.False(fader);
            Assert.True(faded.intensity <= 0f);
            Assert.Equal(0.196f, flickered.intensity, 4);
            Assert.Equal(2f, curved.intensity, 3);

            EngineLoop.Frames(60);
            Assert.Equal(4f, curved.intensity, 3);
            curves.gameObject.SetActive(false);
            curves.gameObject.SetActive(true);
            EngineLoop.Frame();
            Assert.True(curved.intensity < 0.01f, curved.intensity.ToString());
            EngineLoop.Frames(400);
            Assert.False(flicker);
            Assert.Equal(2f, flickered.intensity);
        }

        [Fact]
        public void UIEffectsPulseGlideFadeAndScale()
        {
            var pulse = Make<AlphaPulse>("Glow", typeof(Image), typeof(CanvasGroup));
            pulse.maxAlpha = 0.8f;
            pulse.minAlpha = 0.2f;
            pulse.autoStart = true;
            var title = Make<TitleItem>("Title", typeof(TextMeshPro));
            title.transform.localPosition = new Vector3(1, 2, 3);
            var wave = Make<FontScaleEffect>("WaveText", typeof(Text));
            wave.visibleColor = Color.white;
            wave.invisibleColor = Color.clear;

            EngineLoop.Frame();
            Assert.Equal(-50f, title.transform.localPosition.z);
            Assert.Equal(Color.red, title.GetComponent<TextMeshPro>().color);
            wave.TextEffect("Wave 2");
            EngineLoop.Frames(14);
            Assert.Equal(0.62f, pulse.GetComponent<Image>().color.a, 4);
            Assert.Equal(0.38f, pulse.GetComponent<CanvasGroup>().alpha, 4);
            Assert.Equal("Wave 2", wave.GetComponent<Text>().text);
            Assert.Equal(0.28f, wave.transform.localScale.y, 4);
            Assert.Equal(0.28f, wave.GetComponent<Text>().color.a, 4);

            EngineLoop.Frames(50);
            Assert.Equal(0.38f, pulse.GetComponent<Image>().color.a, 4);
            Assert.Equal(0.62f, pulse.GetComponent<CanvasGroup>().alpha, 4);
            Assert.Equal(Vector3.one, wave.transform.localScale);
            Assert.Equal(1f, wave.GetComponent<Text>().color.a);
            pulse.StopPulsing();
            EngineLoop.Frames(200);
            Assert.Equal(0.2f, pulse.GetComponent<Image>().color.a, 4);
            Assert.Equal(new Vector3(1, 2, 3), title.transform.localPosition);
            Assert.Equal(0.95f, title.GetComponent<TextMeshPro>().color.b, 4);
            Assert.Equal(0f, wave.GetComponent<Text>().color.a);
        }

        [Fact]
        public void ReactivatorReplaysItsChildrenEachPeriodAndRotateSpinsWhileEnabled()
        {
            var demo = Make<ExplosionDemoReactivator>("Explosion");
            demo.TimeDelayToReactivate = 1f;
            var flash = Make<ExplosionsLightCurves>("Flash", typeof(Light));
            flash.GraphTimeMultiplier = 0.5f;
            flash.transform.SetParent(demo.transform);
            var spinner = Make<Rotate>("Spinner");
            spinner.rot = new Vector3(0, 90, 0);
            spinner.speed = 2f;

            EngineLoop.Frames(25);
            Assert.Equal(90f, spinner.transform.eulerAngles.y, 3);
            spinner.enable = false;
            EngineLoop.Frames(20);
            Assert.Equal(90f, spinner.transform.eulerAngles.y, 3);
            Assert.Equal(1f, flash.GetComponent<Light>().intensity);
            EngineLoop.Frames(10);
            Assert.True(flash.GetComponent<Light>().intensity < 0.1f);
        }

        [Fact]
        public void CommonColorBufferWritesRRGGBBAAAndReadsEveryFormat()
        {
            Assert.Equal("FF8000FF", CommonColorBuffer.ColorToString(new Color32(255, 128, 0, 255)));
            Assert.Equal(new Color32(255, 128, 0, 204), CommonColorBuffer.StringToColor("FF8000CC"));
            Assert.Equal(new Color32(18, 52, 86, 255), CommonColorBuffer.StringToColor("123456"));
            Assert.Equal(new Color32(255, 136, 0, 204), CommonColorBuffer.StringToColor("F80C"));
            Assert.Equal(new Color32(255, 136, 0, 255), CommonColorBuffer.StringToColor("F80"));
            Assert.Throws<FormatException>(() => CommonColorBuffer.StringToColor("12345"));
            Assert.Throws<FormatException>(() => CommonColorBuffer.StringToColor("GG0000"));
        }
    }
}
