// Stand-in for the Realm package (not served): the objects of a realm are kept in a JSON file under
// GARROVIA_DATA, upserted by [PrimaryKey], and the migration callback runs when the stored schema
// version is older than the configured one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Realms
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoredAttribute : Attribute { }

    public class RealmObject
    {
        internal Realm Owner;
    }

    public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

    public class Migration
    {
        public Realm OldRealm { get; internal set; }
        public Realm NewRealm { get; internal set; }
    }

    public class RealmConfiguration
    {
        public RealmConfiguration(string optionalPath = null)
        {
            DatabasePath = Path.Combine(Plugin.Settings.CrossSettings.DataFolder, optionalPath ?? "default.realm");
        }

        public string DatabasePath { get; }
        public ulong SchemaVersion { get; set; }
        public MigrationCallbackDelegate MigrationCallback { get; set; }
        public Type[] ObjectClasses { get; set; }
    }

    public class Realm : IDisposable
    {
        private readonly object sync = new object();
        private readonly RealmConfiguration config;
        private readonly Dictionary<Type, List<RealmObject>> store = new Dictionary<Type, List<RealmObject>>();
        private readonly Dictionary<string, List<ExpandoObject>> oldData;
        private readonly HashSet<RealmObject> removed = new HashSet<RealmObject>();
        private int depth;

        private Realm(RealmConfiguration config)
        {
            this.config = config;
            foreach (var type in config.ObjectClasses ?? new Type[0])
                store[type] = new List<RealmObject>();
        }

        private Realm(Dictionary<string, List<ExpandoObject>> oldData)
        {
            this.oldData = oldData;
        }

        public static Realm GetInstance(RealmConfiguration config)
        {
            var realm = new Realm(config);
            if (!File.Exists(config.DatabasePath))
            {
                realm.Save();
                return realm;
            }
            JObject file;
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(config.DatabasePath))) { DateParseHandling = DateParseHandling.None })
                file = JObject.Load(reader);
            var objects = (JObject)file["Objects"];
            realm.Load(objects);
            var stored = file.Value<ulong>("SchemaVersion");
            if (stored < config.SchemaVersion)
            {
                var migration = new Migration { OldRealm = new Realm(ReadDynamic(objects)), NewRealm = realm };
                realm.Write(() => config.MigrationCallback?.Invoke(migration, stored));
            }
            return realm;
        }

        /// <summary>
        /// Returns a copy taken now, so later adds and removes do not show in it; Realm's query
        /// results are live and follow later writes.
        /// </summary>
        public IQueryable<T> All<T>() where T : RealmObject
        {
            lock (sync)
            {
                return store.TryGetValue(typeof(T), out var list) ? list.Cast<T>().ToList().AsQueryable() : new List<T>().AsQueryable();
            }
        }

        /// <summary>The objects of a class as stored, with their stored property names (used by migrations).</summary>
        public IQueryable<dynamic> All(string className)
        {
            if (oldData != null)
                return (oldData.TryGetValue(className, out var old) ? old : new List<ExpandoObject>()).Cast<dynamic>().AsQueryable();
            lock (sync)
            {
                return store.Where(s => s.Key.Name == className).SelectMany(s => s.Value).Cast<dynamic>().ToList().AsQueryable();
            }
        }

        /// <summary>
        /// Nested calls only count depth and save once the outermost ends, and an exception from
        /// action skips the save without undoing in-memory changes; Realm throws on a write begun
        /// inside another and rolls back a transaction whose action throws.
        /// </summary>
        public void Write(Action action)
        {
            lock (sync)
            {
                depth++;
                try
                {
                    action();
                }
                finally
                {
                    depth--;
                }
                if (depth == 0)
                    Commit();
            }
        }

        /// <summary>
        /// Add opens its own write here, so it works outside Write; Realm throws when Add is called
        /// outside a write transaction.
        /// </summary>
        public void Add(RealmObject obj, bool update = false)
        {
            Write(() => Manage(obj, update));
        }

        /// <summary>
        /// Remove likewise opens its own write, where Realm requires an open write transaction.
        /// </summary>
        public void Remove(RealmObject obj)
        {
            Write(() =>
            {
                if (obj.Owner != this)
                    throw new ArgumentException("Object is not managed by this realm");
                store[obj.GetType()].Remove(obj);
                obj.Owner = null;
                removed.Add(obj);
            });
        }

        /// <summary>
        /// Does nothing here; disposing a Realm closes it, and later use of that instance throws
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose() { }

        /// <summary>Adds an object, or copies it onto the stored one with the same primary key.</summary>
        private RealmObject Manage(RealmObject obj, bool update)
        {
            if (obj == null || obj.Owner == this)
                return obj;
            var key = PrimaryKey(obj.GetType());
            var existing = key == null ? null : store[obj.GetType()].FirstOrDefault(o => Equals(key.GetValue(o), key.GetValue(obj)));
            if (existing != null)
            {
                if (!update)
                    throw new InvalidOperationException("An object with primary key " + key.GetValue(obj) + " already exists");
                foreach (var p in Persisted(obj.GetType()))
                {
                    if (IsList(p.PropertyType))
                    {
                        var items = ((IList)p.GetValue(obj)).Cast<object>().ToList();
                        var target = (IList)p.GetValue(existing);
                        target.Clear();
                        items.ForEach(i => target.Add(i));
                    }
                    else if (p.CanWrite)
                        p.SetValue(existing, p.GetValue(obj));
                }
                // With update, the values are copied onto the stored object and obj itself stays
                // unmanaged, whereas Realm makes the passed object managed.
                return existing;
            }
            obj.Owner = this;
            removed.Remove(obj);
            store[obj.GetType()].Add(obj);
            return obj;
        }

        /// <summary>Drops removed objects from links and lists, adds the unmanaged objects linked from managed ones, saves.</summary>
        private void Commit()
        {
            var pending = new Queue<RealmObject>(store.Values.SelectMany(l => l));
            while (pending.Count > 0)
            {
                var obj = pending.Dequeue();
                foreach (var p in Persisted(obj.GetType()))
                {
                    if (IsList(p.PropertyType))
                    {
                        var list = (IList)p.GetValue(obj);
                        for (int i = list.Count - 1; i >= 0; i--)
                        {
                            var item = (RealmObject)list[i];
                            if (item == null || removed.Contains(item)) { list.RemoveAt(i); continue; }
                            if (item.Owner == this) continue;
                            var managed = Manage(item, true);
                            list[i] = managed;
                            pending.Enqueue(managed);
                        }
                    }
                    else if (typeof(RealmObject).IsAssignableFrom(p.PropertyType) && p.GetValue(obj) is RealmObject link)
                    {
                        if (removed.Contains(link)) { p.SetValue(obj, null); continue; }
                        if (link.Owner == this) continue;
                        var managed = Manage(link, true);
                        p.SetValue(obj, managed);
                        pending.Enqueue(managed);
                    }
                }
            }
            removed.Clear();
            Save();
        }

        private void Save()
        {
            var index = new Dictionary<RealmObject, string>();
            foreach (var pair in store)
                for (int i = 0; i < pair.Value.Count; i++)
                    index[pair.Value[i]] = pair.Key.Name + ":" + i;
            var objects = new JObject();
            foreach (var pair in store)
            {
                var array = new JArray();
                foreach (var obj in pair.Value)
                {
                    var json = new JObject();
                    foreach (var p in Persisted(pair.Key))
                    {
                        var value = p.GetValue(obj);
                        if (IsList(p.PropertyType))
                            json[p.Name] = new JArray(((IList)value).Cast<RealmObject>().Select(o => Ref(index, o)));
                        else if (value is RealmObject link)
                            json[p.Name] = Ref(index, link);
                        else
                            json[p.Name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                    }
                    array.Add(json);
                }
                objects[pair.Key.Name] = array;
            }
            var file = new JObject { ["SchemaVersion"] = config.SchemaVersion, ["Objects"] = objects };
            Directory.CreateDirectory(Path.GetDirectoryName(config.DatabasePath));
            var tmp = config.DatabasePath + ".tmp";
            File.WriteAllText(tmp, file.ToString(Formatting.None));
            File.Move(tmp, config.DatabasePath, true);
        }

        private static JToken Ref(Dictionary<RealmObject, string> index, RealmObject obj)
        {
            return index.TryGetValue(obj, out var id) ? new JObject { ["$ref"] = id } : JValue.CreateNull();
        }

        private void Load(JObject objects)
        {
            var made = new Dictionary<string, List<RealmObject>>();
            foreach (var cls in objects.Properties())
            {
                var type = store.Keys.FirstOrDefault(t => t.Name == cls.Name);
                if (type == null) continue;
                made[cls.Name] = cls.Value.Select(_ => (RealmObject)Activator.CreateInstance(type)).ToList();
                made[cls.Name].ForEach(o => o.Owner = this);
                store[type].AddRange(made[cls.Name]);
            }
            Func<JToken, RealmObject> resolve = token =>
            {
                var id = (token as JObject)?.Value<string>("$ref")?.Split(':');
                return id != null && made.TryGetValue(id[0], out var list) ? list[int.Parse(id[1])] : null;
            };
            foreach (var pair in made)
            {
                var array = (JArray)objects[pair.Key];
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    var obj = pair.Value[i];
                    foreach (var p in Persisted(obj.GetType()))
                    {
                        var token = array[i][p.Name];
                        if (token == null || token.Type == JTokenType.Null) continue;
                        if (IsList(p.PropertyType))
                        {
                            var list = (IList)p.GetValue(obj);
                            foreach (var item in token.Select(resolve).Where(o => o != null && p.PropertyType.GetGenericArguments()[0].IsInstanceOfType(o)))
                                list.Add(item);
                        }
                        else if (typeof(RealmObject).IsAssignableFrom(p.PropertyType))
                        {
                            var link = resolve(token);
                            if (p.PropertyType.IsInstanceOfType(link))
                                p.SetValue(obj, link);
                        }
                        else
                        {
                            try { p.SetValue(obj, token.ToObject(p.PropertyType)); }
                            catch (Exception e) when (e is FormatException || e is ArgumentException || e is JsonException || e is InvalidCastException) { }
                        }
                    }
                }
            }
        }

        private static Dictionary<string, List<ExpandoObject>> ReadDynamic(JObject objects)
        {
            var made = objects.Properties().ToDictionary(c => c.Name, c => c.Value.Select(_ => new ExpandoObject()).ToList());
            Func<JToken, object> value = null;
            value = token =>
            {
                if (token is JObject o && o.Value<string>("$ref") is string id)
                {
                    var parts = id.Split(':');
                    return made.TryGetValue(parts[0], out var list) ? list[int.Parse(parts[1])] : null;
                }
                if (token is JArray a)
                    return a.Select(value).ToList();
                return (token as JValue)?.Value;
            };
            foreach (var cls in objects.Properties())
                for (int i = 0; i < made[cls.Name].Count; i++)
                {
                    IDictionary<string, object> obj = made[cls.Name][i];
                    foreach (var p in ((JObject)cls.Value[i]).Properties())
                        obj[p.Name] = value(p.Value);
                }
            return made;
        }

        private static readonly Dictionary<Type, PropertyInfo[]> persisted = new Dictionary<Type, PropertyInfo[]>();

        private static PropertyInfo[] Persisted(Type type)
        {
            lock (persisted)
            {
                if (!persisted.TryGetValue(type, out var props))
                {
                    props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null
                                    && (p.GetSetMethod() != null || IsList(p.PropertyType))
                                    && !p.IsDefined(typeof(IgnoredAttribute), true))
                        .ToArray();
                    persisted[type] = props;
                }
                return props;
            }
        }

        private static PropertyInfo PrimaryKey(Type type)
        {
            return Persisted(type).FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute), true));
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>)
                   && typeof(RealmObject).IsAssignableFrom(type.GetGenericArguments()[0]);
        }
    }
}
