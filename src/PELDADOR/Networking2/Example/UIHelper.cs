/*
 * Builds Unity UI pieces in code: a canvas with a scaler and a raycaster, plus text, button and
 * image objects, each on its own GameObject on the UI layer. Create makes the bare component, and
 * the other Create helpers style it. Add and AddTo parent one piece under another, so calls can
 * chain, as in CreateText().AddTo(button).
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PELDADOR.Networking2.Example
{
  public static class UIHelper
  {
    public static Canvas CreateCanvas(string name = "Canvas")
    {
      var go = new GameObject(name);
      var canvas = go.AddComponent<Canvas>();

      go.AddComponent<CanvasScaler>();

      go.AddComponent<GraphicRaycaster>();
      go.layer = LayerMask.NameToLayer("UI");

      // Buttons receive no clicks without an EventSystem and an input module. One is made only
      // when the scene has none.
      if (GameObject.FindObjectOfType<EventSystem>() == null)
      {
        new GameObject("Event System").AddComponent<EventSystem>()
          .gameObject.AddComponent<StandaloneInputModule>();
      }
      return canvas;
    }
    public static void Add(this Behaviour behaviour, UIBehaviour uiBehaviour)
    {
      // Setting the parent keeps the world pose, so scale, rotation and position are reset
      // afterwards. This places the piece at the parent's pivot with unit scale.
      uiBehaviour.transform.parent = behaviour.transform;
      var rect = uiBehaviour.gameObject.GetComponent<RectTransform>();
      rect.localScale = Vector3.one;
      rect.localRotation = Quaternion.identity;
      rect.localPosition = Vector3.zero;
    }

    public static T AddTo<T>(this T uiBehaviour, Behaviour behaviour) where T : UIBehaviour
    {
      behaviour.Add(uiBehaviour);
      return uiBehaviour;
    }
    public static T Create<T>() where T : UIBehaviour
    {
      // The object is named after the component's full type name, for example UnityEngine.UI.Text.
      var go = new GameObject(typeof(T).ToString());
      var component = go.AddComponent<T>();
      go.layer = LayerMask.NameToLayer("UI");
      return component;
    }
    public static Text CreateText()
    {
      var text = UIHelper.Create<Text>();
      text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
      text.color = Color.black;
      return text;
    }
    public static Button CreateButton()
    {
      var button = UIHelper.Create<Button>();
      var image = button.gameObject.AddComponent<Image>();
      button.targetGraphic = image;

      var text = UIHelper.CreateText().AddTo(button);
      text.text = "HelloWorld";
      text.color = Color.black;

      text.alignment = TextAnchor.MiddleCenter;

      var rect = text.GetComponent<RectTransform>();

      // Anchors spanning 0 to 1 make the label stretch with the button's rectangle.
      rect.anchorMin = Vector2.zero;
      rect.anchorMax = Vector2.one;

      return button;
    }
    public static Image CreateImage()
    {
      return UIHelper.Create<Image>();
    }
  }
}
