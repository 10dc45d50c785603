// Stand-in for the host tool's object model, which cannot be had here: it reads a model from a
// JSON file and serves every JSON object as one object that implements the GenAPI interfaces it
// names, so that the serializer can be run as the host runs it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Castle.DynamicProxy;
using Newtonsoft.Json.Linq;

namespace Interop.DVGenAPILib
{
    /// <summary>
    /// Each JSON object lists its interfaces in "$types" ("IGenSignalPort", "AR4.IGenSignalPort",
    /// ...); every object is an IGenItem of both models. A property or a parameterless method reads
    /// the field of its own name ("get_" dropped); a missing field gives null, 0, false or an empty
    /// item set, an enum is read from its name or number and a JSON array is an item set. A method with
    /// parameters then selects inside its field by each argument in turn: an int is a 1-based index
    /// into an array, a model object its "$id", any other value its name. "$ref" names an "$id".
    /// ReportErrorText writes the text to standard error.
    /// </summary>
    public class GenModel : IInterceptor
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();
        private readonly Dictionary<string, JObject> ids = new Dictionary<string, JObject>();
        private readonly Dictionary<JObject, object> proxies = new Dictionary<JObject, object>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<object, JObject> fields = new Dictionary<object, JObject>(ReferenceEqualityComparer.Instance);

        public static IGenServiceAPI Load(string path)
        {
            JObject root = JObject.Parse(File.ReadAllText(path));
            GenModel model = new GenModel();
            foreach (JObject o in root.DescendantsAndSelf().OfType<JObject>().Where(o => o["$id"] != null))
            {
                model.ids[(string)o["$id"]] = o;
            }
            return (IGenServiceAPI)model.Read(root, typeof(IGenServiceAPI));
        }

        public void Intercept(IInvocation invocation)
        {
            if (invocation.Method.ReturnType == typeof(void))
            {
                Console.Error.Write(invocation.Arguments[0]);
                return;
            }
            string name = invocation.Method.Name.StartsWith("get_") ? invocation.Method.Name.Substring(4) : invocation.Method.Name;
            JToken token = fields[invocation.Proxy][name];
            foreach (object argument in invocation.Arguments)
            {
                token = Resolve(token);
                if (token is JArray array && argument is int index)
                {
                    token = array[index - 1];
                }
                else if (token is JObject obj && argument != null)
                {
                    token = obj[fields.TryGetValue(argument, out JObject o) ? (string)o["$id"] : argument.ToString()];
                }
            }
            invocation.ReturnValue = Read(token, invocation.Method.ReturnType);
        }

        private JToken Resolve(JToken token)
        {
            return token is JObject o && o["$ref"] != null ? ids[(string)o["$ref"]] : token;
        }

        private object Read(JToken token, Type type)
        {
            token = Resolve(token);
            bool isSet = type.IsInterface && typeof(IEnumerable).IsAssignableFrom(type);
            if (token == null || token.Type == JTokenType.Null)
            {
                return isSet ? new ItemSet(new List<object>()) : type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (isSet)
            {
                return new ItemSet(token.Select(item => Read(item, typeof(IGenItem))).ToList());
            }
            if (type.IsInterface)
            {
                return Proxy((JObject)token);
            }
            if (type.IsEnum)
            {
                return ReadEnum(type, (string)token);
            }
            return token.ToObject(type);
        }

        /// <summary>
        /// A name that this enum lacks is looked up in the enum of the same name of the other
        /// model, since both models share the numbers.
        /// </summary>
        private static object ReadEnum(Type type, string name)
        {
            return Enum.TryParse(type, name, out object value) ? value
                : Enum.ToObject(type, Enum.Parse(type.Assembly.GetTypes().First(t => t != type && t.Name == type.Name), name));
        }

        private object Proxy(JObject obj)
        {
            if (!proxies.TryGetValue(obj, out object proxy))
            {
                Type[] types = (obj["$types"] ?? new JArray()).Select(t => (string)t)
                    .Select(t => typeof(GenModel).Assembly.GetType(t.StartsWith("AR4.") ? "Interop.DVGenAPILibAR4." + t.Substring(4) : "Interop.DVGenAPILib." + t, true))
                    .Concat(new[] { typeof(IGenItem), typeof(Interop.DVGenAPILibAR4.IGenItem) }).Distinct().ToArray();
                proxy = Generator.CreateInterfaceProxyWithoutTarget(types[0], types.Skip(1).ToArray(), this);
                proxies[obj] = proxy;
                fields[proxy] = obj;
            }
            return proxy;
        }

        private class ItemSet : IGenItemSet, Interop.DVGenAPILibAR4.IGenItemSet
        {
            private readonly List<object> items;

            public ItemSet(List<object> items)
            {
                this.items = items;
            }

            public int Count => items.Count;

            public IGenItem this[int index] => (IGenItem)items[index - 1];

            Interop.DVGenAPILibAR4.IGenItem Interop.DVGenAPILibAR4.IGenItemSet.this[int index] => (Interop.DVGenAPILibAR4.IGenItem)items[index - 1];

            public IEnumerator GetEnumerator()
            {
                return items.GetEnumerator();
            }
        }
    }
}
