// Builds scene objects and prefabs the way the engine's scene and prefab files would hold them
// (those files are not written: only what the game's code looks up is built).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static class Build
    {
        public static GameObject Obj(string name, GameObject parent)
        {
            return Obj(name, parent, Vector3.zero);
        }

        public static GameObject Obj(string name, GameObject parent, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                go.transform.parent = parent.transform;
                go.layer = parent.layer;
            }
            go.transform.localPosition = localPosition;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            return go;
        }

        public static T Child<T>(string name, GameObject parent) where T : Component
        {
            return Obj(name, parent).AddComponent<T>();
        }

        public static UILabel Label(string name, GameObject parent, string text = "")
        {
            UILabel label = Child<UILabel>(name, parent);
            label.text = text;
            return label;
        }

        public static UISprite Sprite(string name, GameObject parent, string sprite = "")
        {
            UISprite widget = Child<UISprite>(name, parent);
            widget.spriteName = sprite;
            return widget;
        }

        /// <summary>A sprite button whose taps reach the handler through its UIEventListener.</summary>
        public static UIButton Button(string name, GameObject parent, UIEventListener.VoidDelegate onClick)
        {
            UIButton button = Sprite(name, parent, name).gameObject.AddComponent<UIButton>();
            button.gameObject.AddComponent<BoxCollider>();
            if (onClick != null)
            {
                UIEventListener.Get(button.gameObject).onClick = onClick;
            }
            return button;
        }

        /// <summary>A tween that waits to be played, with its finished delegate joined.</summary>
        public static T Tween<T>(GameObject go, float duration, EventDelegate.Callback onFinished = null) where T : UITweener
        {
            T tween = go.AddComponent<T>();
            tween.duration = duration;
            tween.enabled = false;
            if (onFinished != null)
            {
                EventDelegate.Add(tween.onFinished, onFinished);
            }
            return tween;
        }

        /// <summary>An alpha tween from one value to another, waiting to be played.</summary>
        public static TweenAlpha Fade(GameObject go, float from, float to, float duration, EventDelegate.Callback onFinished = null)
        {
            TweenAlpha tween = Tween<TweenAlpha>(go, duration, onFinished);
            tween.from = from;
            tween.to = to;
            return tween;
        }

        /// <summary>A row of digit sprites, one a decimal place.</summary>
        public static GameObject Digits(string name, string digit, int count, GameObject parent)
        {
            GameObject row = Obj(name, parent);
            for (int i = 0; i < count; ++i)
            {
                Sprite(digit + i, row);
            }
            return row;
        }

        /// <summary>An animator with states of that length; each event is (time, method).</summary>
        public static Animator Animator(GameObject go, float length, params string[] states)
        {
            Animator animator = go.AddComponent<Animator>();
            foreach (string state in states)
            {
                animator.AddState(state, length, true);
            }
            return animator;
        }

        public static KeyValuePair<float, string> Event(float time, string method)
        {
            return new KeyValuePair<float, string>(time, method);
        }

        /// <summary>Registers a prefab under its path (Resources) or name (asset bundle).</summary>
        public static GameObject Prefab(string key, Func<GameObject> build)
        {
            GameObject prefab = EnginePlayer.BuildAsset(build);
            EnginePlayer.prefabs[key] = prefab;
            return prefab;
        }

        /// <summary>A prefab with only its name: art that is missing here.</summary>
        public static GameObject Blank(string name)
        {
            return Prefab(name, () => new GameObject(name));
        }
    }
}
