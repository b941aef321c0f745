// Stand-in for the game engine's JsonUtility, with its rules (public and [SerializeField] fields only, vectors and colours as objects, enums as numbers), written over Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new EngineContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            FloatFormatHandling = FloatFormatHandling.Symbol
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            JsonSerializer serializer = JsonSerializer.Create(s_Settings);
            using (StringWriter sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            using (JsonTextWriter writer = new JsonTextWriter(sw))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                serializer.Serialize(writer, obj);
                return sw.ToString();
            }
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            object obj = Activator.CreateInstance(type, true);
            JsonConvert.PopulateObject(json, obj, s_Settings);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
        }

        private sealed class EngineContractResolver : DefaultContractResolver
        {
            private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                Stack<Type> chain = new Stack<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject))
                    {
                        break;
                    }
                    chain.Push(t);
                }
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(Fields))
                    {
                        if (Cloner.IsSerializedField(f) && !typeof(Object).IsAssignableFrom(f.FieldType))
                        {
                            members.Add(f);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                p.ValueProvider = new NeverNullValueProvider((FieldInfo)member, p.ValueProvider);
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.Converter = null;
                return contract;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                if (objectType.IsPrimitive || objectType.IsEnum || objectType == typeof(string) || objectType.IsArray
                    || (objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    return base.CreateContract(objectType);
                }
                return CreateObjectContract(objectType);
            }
        }

        // Writes what the engine writes for an empty field: "" for a string, [] for a list, an object for a class.
        private sealed class NeverNullValueProvider : IValueProvider
        {
            private readonly FieldInfo m_Field;
            private readonly IValueProvider m_Inner;

            public NeverNullValueProvider(FieldInfo field, IValueProvider inner)
            {
                m_Field = field;
                m_Inner = inner;
            }

            public object GetValue(object target)
            {
                object v = m_Inner.GetValue(target);
                if (v != null)
                {
                    return v;
                }
                Type t = m_Field.FieldType;
                if (t == typeof(string))
                {
                    return "";
                }
                if (t.IsArray)
                {
                    return Array.CreateInstance(t.GetElementType(), 0);
                }
                return Activator.CreateInstance(t, true);
            }

            public void SetValue(object target, object value)
            {
                m_Inner.SetValue(target, value);
            }
        }
    }
}
