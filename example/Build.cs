using System;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>Small helpers that put objects together the way a scene file holds them.</summary>
    public static class Build
    {
        public static GameObject Obj(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static GameObject Ui(string name, Transform parent = null)
        {
            var go = Obj(name, parent);
            go.AddComponent<RectTransform>();
            return go;
        }

        public static T Add<T>(string name, Transform parent) where T : Component => Ui(name, parent).AddComponent<T>();

        public static Text Label(string name, Transform parent) => Add<Text>(name, parent);

        /// <summary>A blank sprite standing in for missing art.</summary>
        public static Sprite Blank() => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));

        /// <summary>A button whose click calls onClick on the component it names, as a scene's persistent listener does (Instantiate points it at the copy).</summary>
        public static Button Button(string name, Transform parent, UnityEngine.Events.UnityAction onClick = null)
        {
            var b = Add<Button>(name, parent);
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        public static Material Mat() => new Material(Shader.Find("Standard"));
    }
}
