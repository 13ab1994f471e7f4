/*
 * The project's general helpers: assertions, a time-driven 0..1 coroutine, transform traversal,
 * activation and layers, pooled-object release, parenting, byte arrays, MD5 text, JSON through
 * System.Text.Json (loose objects read as Dictionary<string, object>, List<object>, int, double,
 * string and bool) and invariant-culture number parsing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

namespace LocalUtils
{
    public static class Utils
    {
        public static void Assert(bool cond, string msg = null)
        {
            if (!cond)
            {
                throw new Exception(msg ?? "Assertion failed");
            }
        }

        /// <summary>
        /// Calls lerp each frame with the elapsed fraction of sec, then once with 1.
        /// </summary>
        public static IEnumerator TimeLerp01(float sec, bool realTime, Action<float> lerp)
        {
            float start = realTime ? Time.realtimeSinceStartup : Time.time;
            float dt = 0;
            while (dt < sec)
            {
                lerp(Mathf.Clamp01(dt / sec));
                yield return null;
                dt = (realTime ? Time.realtimeSinceStartup : Time.time) - start;
            }
            lerp(1);
        }

        /// <summary>
        /// Visits root and all its descendants, depth first.
        /// </summary>
        public static void Traverse(Transform root, Action<Transform> visit)
        {
            visit(root);
            foreach (Transform child in root)
            {
                Traverse(child, visit);
            }
        }

        /// <summary>
        /// Visits root and its descendants, depth first; a true answer skips that node's children.
        /// </summary>
        public static void Traverse(Transform root, Func<Transform, bool> visit)
        {
            if (visit(root))
            {
                return;
            }
            foreach (Transform child in root)
            {
                Traverse(child, visit);
            }
        }

        public static void SetActive(GameObject go, bool active)
        {
            go.SetActive(active);
        }

        /// <summary>
        /// Sets go and, when activating, every parent up the chain, so go ends activeInHierarchy.
        /// </summary>
        public static void SetActiveHierarchy(GameObject go, bool active)
        {
            go.SetActive(active);
            if (active)
            {
                for (Transform p = go.transform.parent; p != null; p = p.parent)
                {
                    p.gameObject.SetActive(true);
                }
            }
        }

        public static void SetLayer(GameObject go, int layer)
        {
            Traverse(go.transform, t => { t.gameObject.layer = layer; });
        }

        /// <summary>
        /// Hands a pooled object back to ObjectCache, or destroys it when the cache doesn't own it.
        /// </summary>
        public static void Free(GameObject go)
        {
            if (ObjectCache.instance == null || !ObjectCache.instance.Release(go))
            {
                UnityEngine.Object.Destroy(go);
            }
        }

        public static T GetOrAddComponent<T>(this GameObject go) where T : Component
        {
            T comp = go.GetComponent<T>();
            if (comp == null)
            {
                comp = go.AddComponent<T>();
            }
            return comp;
        }

        /// <summary>
        /// Parents son to parent. With resetLocal the position and rotation son had become its
        /// local ones under parent, and its own local scale is kept.
        /// </summary>
        public static void MakeRelation(Transform son, Transform parent, bool resetLocal)
        {
            if (resetLocal)
            {
                Vector3 pos = son.position;
                Quaternion rot = son.rotation;
                Vector3 scale = son.localScale;
                son.parent = parent;
                son.localPosition = pos;
                son.localRotation = rot;
                son.localScale = scale;
            }
            else
            {
                son.parent = parent;
            }
        }

        /// <summary>
        /// The T on go or on its nearest parent that has one; null if none does.
        /// </summary>
        public static T FindInParents<T>(GameObject go) where T : Component
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                T comp = t.GetComponent<T>();
                if (comp != null)
                {
                    return comp;
                }
            }
            return null;
        }

        public static byte[] Concat(byte[] a, byte[] b)
        {
            byte[] ans = new byte[a.Length + b.Length];
            Buffer.BlockCopy(a, 0, ans, 0, a.Length);
            Buffer.BlockCopy(b, 0, ans, a.Length, b.Length);
            return ans;
        }

        public static bool Equals(byte[] a, byte[] b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            return a.AsSpan().SequenceEqual(b);
        }

        /// <summary>
        /// Lowercase hex of the MD5 of the UTF-8 text.
        /// </summary>
        public static string Md5(string text)
        {
            byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text));
            return Convert.ToHexStringLower(hash);
        }

        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new LooseObjectConverter() }
        };

        public static string ToJson<T>(T obj)
        {
            return JsonSerializer.Serialize(obj, jsonOptions);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, jsonOptions);
        }

        /// <summary>
        /// Reads values typed object: whole numbers in int range as int, other numbers as double,
        /// text as string, objects as Dictionary<string, object>, arrays as List<object>.
        /// </summary>
        private class LooseObjectConverter : JsonConverter<object>
        {
            public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.Number:
                        int i;
                        if (reader.TryGetInt32(out i))
                        {
                            return i;
                        }
                        return reader.GetDouble();
                    case JsonTokenType.String:
                        return reader.GetString();
                    case JsonTokenType.True:
                        return true;
                    case JsonTokenType.False:
                        return false;
                    case JsonTokenType.StartArray:
                        var list = new List<object>();
                        while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                        {
                            list.Add(Read(ref reader, typeof(object), options));
                        }
                        return list;
                    case JsonTokenType.StartObject:
                        var dict = new Dictionary<string, object>();
                        while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
                        {
                            string key = reader.GetString();
                            reader.Read();
                            dict[key] = Read(ref reader, typeof(object), options);
                        }
                        return dict;
                    default:
                        return null;
                }
            }

            public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
            {
                if (value.GetType() == typeof(object))
                {
                    writer.WriteStartObject();
                    writer.WriteEndObject();
                    return;
                }
                JsonSerializer.Serialize(writer, value, value.GetType(), options);
            }
        }

        public static int TryParse(this string s, int def)
        {
            int ans;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out ans) ? ans : def;
        }

        public static float TryParse(this string s, float def)
        {
            float ans;
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out ans) ? ans : def;
        }
    }
}
