// Stand-in for the native engine bridge: the object model, held in memory. Object files are read
// from and written to their text (ObjectText); objects and files are kept in HHBaseObjectManager's
// maps, keyed "file path/object name". Each handler (object type) keeps in its placeholder object
// the fields Types knows of that type and those seen on objects of that type (empty, of the kind
// seen; a number vector keeps the count seen, with zeros): they type ambiguous text ("" for an
// empty link) and give new objects their fields; an object read from a file has the fields its
// text holds and those Types knows. Editors' view objects get the viewport's delegates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using HHTools;
using HHTools.BaseObjects.Actions;

namespace HHBridge
{
    public static partial class ObjectStore
    {
        const string Local = "$LOCAL$/";
        // The field that holds a block's place in the nodal editor, "int2(x, y)": it is the object's Position.
        const string PositionField = "EditorInfosPosition";
        static readonly object s_Lock = new object();
        static readonly HashSet<HHBaseObjectFile> s_Modified = new HashSet<HHBaseObjectFile>();
        static readonly Dictionary<HHBaseObjectFile, string> s_Versions = new Dictionary<HHBaseObjectFile, string>();
        static readonly Dictionary<HHBaseObjectField, object> s_Incoming = new Dictionary<HHBaseObjectField, object>();
        static long s_LastID;

        delegate void MessageErrorCall(IntPtr script);

        public static void Hook()
        {
            foreach (string c in Types.Classes)
                Handler(c);
            HHBaseObjectManager m = HHBaseObjectManager.Instance;
            m.BaseObjectFileAndCreateIFN = (path, serialize, result) => { result.File = Try(() => FileAndCreateIFN(path)); result.OnComplete(); };
            m.BaseObjectAndCreateIFN = (path, result) => result.SetResult(Try(() => ObjectAndCreateIFN(path)));
            m.UnloadFile = Unload;
            m.FindFilePackPath = path => EditorBackend.GetOwnerPackFromFullPath(path);
            m.ListFiles = () => { lock (s_Lock) return HHBaseObjectManager.BaseObjectFiles.Values.ToList(); };
            // Without the object itself, which callers add (a node's copy) or delete last.
            m.GetInternalConnectedObjects = o => Connected(o, true).Skip(1).ToList();
            m.GetConnectedObjects = o => Connected(o, false);
            m.ConvertToString = ToText;
            m.ConvertObjectToHumanReadableTemplate = ToText;
            m.ReferencingObjects = o => Objects().Where(r => Targets(r).Contains(o.CachedKey)).ToList();
            m.ReferencedObjects = o => Targets(o).Select(Find).Where(r => r != null).Distinct().ToList();
            m.FileModified = f => { lock (s_Lock) return s_Modified.Contains(f); };
            m.FieldCanBePluggedIntoObject = (f, o) => f.IsLink && !f.IsLinkOutput && f.ParentObject != o;
            m.GetBaseObjectFieldsPuggableWithObject = (l, o) => l.Where(f => m.FieldCanBePluggedIntoObject(f, o)).ToList();
            m.GetBaseObjectFieldsPuggableWith = (l, f) => l.Where(g => g.IsLink && f.IsLink && g.IsLinkOutput != f.IsLinkOutput && g.ParentObject != f.ParentObject).ToList();
            m.GetBaseObjectsPuggableWith = (l, f) => l.Where(o => m.FieldCanBePluggedIntoObject(f, o)).ToList();
        }

        #region Files

        static HHBaseObjectFile FileAndCreateIFN(string path)
        {
            HHBaseObjectFile file;
            lock (s_Lock)
            {
                if (HHBaseObjectManager.BaseObjectFiles.TryGetValue(path, out file))
                    return file;
                file = new HHBaseObjectFile { Path = path, CachedObjects = new List<HHBaseObject>(), UnknownObjects = new List<HHUnknownBaseObject>() };
                file.ReloadImpl = Reload;
                file.SaveFileImpl = Save;
                file.RenameImpl = Rename;
                file.MergeImpl = (f, text, result) => { result.ObjectList = Try(() => Merge(f, ObjectText.Parse(text))) ?? new List<HHBaseObject>(); Changed(f); result.OnComplete(); };
                file.AsyncNewObject = (f, handler, name, pos, result) => result.SetResult(Try(() => NewObject(f, handler, name, pos)));
                // Registered before its objects are read, so links into this file find it loaded.
                HHBaseObjectManager.BaseObjectFiles[path] = file;
            }
            try
            {
                Reload(file);
            }
            catch
            {
                lock (s_Lock) HHBaseObjectManager.BaseObjectFiles.Remove(path);
                throw;
            }
            return file;
        }

        /// <summary>Every request gets its answer: a failure is logged and answers null.</summary>
        static T Try<T>(Func<T> f) where T : class
        {
            try
            {
                return f();
            }
            catch (Exception e)
            {
                HHStartup.Log(e.Message);
                return null;
            }
        }

        static bool Reload(HHBaseObjectFile file)
        {
            string physical = EditorBackend.VirtualToPhysical(file.Path);
            ObjectText text = System.IO.File.Exists(physical) ? ObjectText.Parse(System.IO.File.ReadAllText(physical)) : new ObjectText();
            foreach (HHBaseObject o in file.CachedObjects.ToList())
                Remove(o);
            lock (s_Lock)
            {
                s_Versions[file] = text.Version;
                s_Modified.Remove(file);
            }
            Merge(file, text);
            return true;
        }

        static void Save(HHBaseObjectFile file, string alternatePath, bool unused, bool removeOldPathIfDifferent, AsyncBaseObjectFileSaveResult result)
        {
            bool ok = false;
            try
            {
                string path = string.IsNullOrEmpty(alternatePath) ? file.Path : alternatePath;
                string physical = EditorBackend.VirtualToPhysical(path);
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(physical));
                string version;
                lock (s_Lock) s_Versions.TryGetValue(file, out version);
                ObjectText text = new ObjectText { Version = version ?? Editor.Version };
                text.Blocks.AddRange(file.CachedObjects.Select(o => ToBlock(o, file.Path)));
                System.IO.File.WriteAllText(physical, text.ToString());
                if (path != file.Path && removeOldPathIfDifferent)
                {
                    System.IO.File.Delete(EditorBackend.VirtualToPhysical(file.Path));
                    Move(file, path);
                }
                if (path == file.Path)
                    lock (s_Lock) s_Modified.Remove(file);
                ok = true;
            }
            catch (Exception e)
            {
                HHStartup.Log("Cannot save \"" + file.Path + "\": " + e.Message);
            }
            result.OnComplete(ok);
        }

        static void Rename(HHBaseObjectFile file, string newPath, AsyncBaseObjectFileRenameResult result)
        {
            try
            {
                string from = EditorBackend.VirtualToPhysical(file.Path), to = EditorBackend.VirtualToPhysical(newPath);
                if (System.IO.File.Exists(from) && !System.IO.File.Exists(to))
                    System.IO.File.Move(from, to);
                result.Result = Move(file, newPath);
            }
            catch (Exception e)
            {
                HHStartup.Log("Cannot rename \"" + file.Path + "\": " + e.Message);
            }
            result.OnComplete();
        }

        /// <summary>Gives the file and its objects their keys under the new path.</summary>
        static bool Move(HHBaseObjectFile file, string newPath)
        {
            lock (s_Lock)
            {
                if (HHBaseObjectManager.BaseObjectFiles.ContainsKey(newPath))
                    return false;
                HHBaseObjectManager.BaseObjectFiles.Remove(file.Path);
                HHBaseObjectManager.BaseObjectFiles[newPath] = file;
                file.Path = newPath;
            }
            foreach (HHBaseObject o in file.CachedObjects)
                Rekey(o, newPath + "/" + o.Name);
            if (file.Notifiers != null)
                file.Notifiers(file);
            return true;
        }

        static bool Unload(string path)
        {
            HHBaseObjectFile file;
            lock (s_Lock)
            {
                if (!HHBaseObjectManager.BaseObjectFiles.TryGetValue(path, out file))
                    return false;
                HHBaseObjectManager.BaseObjectFiles.Remove(path);
                s_Modified.Remove(file);
                s_Versions.Remove(file);
            }
            foreach (HHBaseObject o in file.CachedObjects.ToList())
                Remove(o);
            return true;
        }

        static void Changed(HHBaseObjectFile file)
        {
            lock (s_Lock) s_Modified.Add(file);
            if (file.BaseObjectsInFileChanged != null)
                DispatcherHelper.UIThread.BeginInvoke(file.BaseObjectsInFileChanged, file, EventArgs.Empty);
        }

        #endregion

        #region Objects

        static HHBaseObject Find(string fullName)
        {
            HHBaseObject o;
            lock (s_Lock) HHBaseObjectManager.BaseObjects.TryGetValue(fullName ?? "", out o);
            return o;
        }

        static List<HHBaseObject> Objects()
        {
            lock (s_Lock) return HHBaseObjectManager.BaseObjects.Values.ToList();
        }

        static HHBaseObject ObjectAndCreateIFN(string fullName)
        {
            string filePath = string.IsNullOrEmpty(fullName) ? null : HHBaseObjectLink.FilePathFromFullName(fullName);
            if (filePath == null)
                return null;
            HHBaseObjectFile file = FileAndCreateIFN(filePath);
            HHBaseObject o = Find(fullName);
            string config = o == null ? Types.ConfigHandler(fullName) : null;
            if (config != null)
                Fill(o = Create(file, config, HHBaseObjectLink.ObjectNameFromFullName(fullName)));
            return o;
        }

        /// <summary>
        /// Adds the blocks to the file as objects (renamed when the name is taken: the blocks' links
        /// to that name then reach the renamed copy).
        /// </summary>
        static List<HHBaseObject> Merge(HHBaseObjectFile file, ObjectText text)
        {
            List<HHBaseObject> added = new List<HHBaseObject>();
            Dictionary<string, string> renamed = new Dictionary<string, string>();
            foreach (ObjectText.Block b in text.Blocks)
            {
                string name = b.Name.StartsWith(Local) ? b.Name.Substring(Local.Length) : System.IO.Path.GetFileName(b.Name);
                added.Add(Create(file, b.Type, name));
                if (added.Last().CachedKey != file.Path + "/" + name)
                    renamed[file.Path + "/" + name] = added.Last().CachedKey;
            }
            Func<HHBaseObjectLink, HHBaseObjectLink> relink = l => l.BasebjectPath() == null || !renamed.ContainsKey(l.BasebjectPath()) ? l
                : Retargeted(l, renamed[l.BasebjectPath()]);
            for (int i = 0; i < added.Count; i++)
            {
                ObjectText.Block b = text.Blocks[i];
                HHBaseObject o = added[i];
                HHBaseObject template = Handler(b.Type).DummyBaseObject;
                foreach (var f in b.Fields)
                {
                    if (f.Key == PositionField)
                    {
                        IList xy = (IList)Parse(f.Value, null, file.Path);
                        o.UpdatePositionAndNotify(new Point(Convert.ToDouble(xy[0]), Convert.ToDouble(xy[1])));
                        continue;
                    }
                    object value = Parse(f.Value, template.ContainsField(f.Key) ? (object)template[f.Key]["Value"] : null, file.Path);
                    if (value is HHBaseObjectLink)
                        value = relink((HHBaseObjectLink)value);
                    else if (value is HHBaseObjectArrayLink)
                    {
                        HHBaseObjectArrayLink links = new HHBaseObjectArrayLink();
                        links.AddRange(((HHBaseObjectArrayLink)value).Select(relink));
                        value = links;
                    }
                    if (!template.ContainsField(f.Key))
                        AddField(template, f.Key, value is string ? "" : IsNumbers(value) ? Activator.CreateInstance(value.GetType(), ((IList)value).Count)
                            : Activator.CreateInstance(value.GetType()));
                    AddField(o, f.Key, value, Values(template[f.Key]));
                }
                // The engine's object has every field of its type; the text may hold only some.
                foreach (var k in Types.Fields(Types.ConfigHandler(o.CachedKey) ?? b.Type))
                    if (!o.ContainsField(k.Item1))
                        AddField(o, k.Item1, Clone(k.Item2), k.Item3);
            }
            return added;
        }

        static HHBaseObject NewObject(HHBaseObjectFile file, string handler, string name, Point position)
        {
            HHBaseObject o = Create(file, handler, string.IsNullOrEmpty(name) ? handler : name);
            o.IsAutoBuiltName = string.IsNullOrEmpty(name);
            Fill(o);
            o.UpdatePositionAndNotify(position);
            if (!ActionNewObject.NotRegister)
                o.RegisterNewObjectAction();
            Changed(file);
            return o;
        }

        /// <summary>Gives a new object the fields its handler's objects have.</summary>
        static void Fill(HHBaseObject o)
        {
            foreach (HHBaseObjectField f in Handler(o.HandlerName).DummyBaseObject.Fields)
                AddField(o, f.Name, Clone((object)f["Value"]), Values(f));
        }

        static HHBaseObject Create(HHBaseObjectFile file, string handler, string name)
        {
            HHBaseObject o = new HHBaseObject { HandlerName = handler, File = file, Tags = new List<string>() };
            HHBaseObjectHandler h = Handler(handler);
            o.BaseClassHandlers.Add(h);
            o.ChildClassHandlers.Add(h);
            o.ChildClassHandlers.AddRange(h.DummyBaseObject.ChildClassHandlers);
            foreach (string baseClass in Types.Bases(handler))
                o.BaseClassHandlers.Add(Handler(baseClass));
            o.GUID = (ulong)System.Threading.Interlocked.Increment(ref s_LastID);
            o.NativeBaseObject = new IntPtr((long)o.GUID);
            o.GetRawNativePointer = x => x.NativeBaseObject;
            o.Rename = (x, newName) => RenameObject(x, x.File.Path + "/" + newName);
            o.RenameFullName = RenameObject;
            o.AsyncSetBaseObjectPosition = (x, pt) =>
            {
                // As Set does: on the UI thread the move is done in the caller's scope (an undo or redo registers nothing).
                if (DispatcherHelper.UIThread.CheckAccess())
                    Moved(x, x.Position, pt);
                else
                    DispatcherHelper.UIThread.BeginInvoke(new Action<HHBaseObject, Point, Point>(Moved), x, x.Position, pt);
            };
            o.AsyncDeleteObject = Delete;
            o.AsyncUnlink = Unlink;
            o.AsyncSetMinificationMode = (x, mode) => DispatcherHelper.UIThread.BeginInvoke(new Action<HHBaseObject.EMinificationMode>(x.UpdateMinificationModeFromSource), mode);
            if (handler == "CNEdEditorParticle_Data")
                AddFieldCalls(o);
            if (Types.IsEditorData(handler))
                Viewport.Attach(o);
            // The engine's compiler is not present: a script has no error messages to hook.
            else if (handler == "CCompilerSyntaxNodeExpression")
                foreach (string call in new[] { "HookMessageError", "UnhookMessageError" })
                    AddCall(o, call, new MessageErrorCall(script => { }));
            lock (s_Lock)
            {
                string key = file.Path + "/" + name;
                for (int n = 1; HHBaseObjectManager.BaseObjects.ContainsKey(key); n++)
                    key = file.Path + "/" + name + "_" + n;
                o.CachedKey = key;
                HHBaseObjectManager.BaseObjects[key] = o;
                file.CachedObjects.Add(o);
            }
            return o;
        }

        /// <summary>
        /// A named delegate of the object. Its callers name no object, so, as the engine's are, it
        /// is handed over as the entry point (DelegateDef.Addr) of a delegate bound to the object;
        /// DelegateDef.Owner keeps that delegate alive with the object.
        /// </summary>
        public static void AddCall(HHBaseObject o, string name, Delegate d)
        {
            o.AddDelegate(name, d, d.GetType(), Marshal.GetFunctionPointerForDelegate(d));
        }

        static HHBaseObjectHandler Handler(string name)
        {
            lock (s_Lock)
            {
                HHBaseObjectHandler h;
                if (HHBaseObjectManager.BaseObjectHandlers.TryGetValue(name, out h))
                    return h;
                h = new HHBaseObjectHandler(name, false, new HHBaseObject { HandlerName = name });
                foreach (var k in Types.Fields(name))
                    AddField(h.DummyBaseObject, k.Item1, Clone(k.Item2), k.Item3);
                // A class joins the child lists of the classes it derives from (the "New ..." and
                // "Convert to" menus list them).
                foreach (string baseClass in Types.Bases(name))
                    Handler(baseClass).DummyBaseObject.ChildClassHandlers.Add(h);
                return h;
            }
        }

        static void Moved(HHBaseObject o, Point from, Point to)
        {
            ActionSetBaseObjectPosition.Register(o, from, to);
            o.UpdatePositionAndNotify(to);
            lock (s_Lock) s_Modified.Add(o.File);
        }

        static void RenameObject(HHBaseObject o, string fullName)
        {
            string from = o.CachedKey;
            if (fullName != from && Find(fullName) == null)
            {
                ActionRenameObject.Register(o.File, from, fullName);
                Rekey(o, fullName);
                Changed(o.File);
            }
            else
                o.SetCacheKey(from);
        }

        static void Rekey(HHBaseObject o, string fullName)
        {
            lock (s_Lock)
            {
                HHBaseObjectManager.BaseObjects.Remove(o.CachedKey);
                HHBaseObjectManager.BaseObjects[fullName] = o;
            }
            string from = o.CachedKey;
            o.SetCacheKey(fullName);
            Retarget(from, fullName);
        }

        static void Delete(HHBaseObject o)
        {
            if (o.IsDestroyed || o.IsDestroying)
                return;
            o.IsDestroying = true;
            // Registered after the links are taken out, so that undo gives the object back before them.
            string text = ToText(new List<HHBaseObject> { o });
            Unlink(o);
            ActionDeleteObject.Register(o.File, text, o.Name);
            Remove(o);
            Changed(o.File);
        }

        static void Remove(HHBaseObject o)
        {
            lock (s_Lock)
            {
                HHBaseObjectManager.BaseObjects.Remove(o.CachedKey);
                o.File.CachedObjects.Remove(o);
            }
            o.OnDestroyed();
        }

        static void Unlink(HHBaseObject o)
        {
            Retarget(o.CachedKey, null);
        }

        /// <summary>
        /// Points the links to an object at its new full name, or takes them out (to null) through
        /// the fields' setters, so that undo puts them back.
        /// </summary>
        static void Retarget(string from, string to)
        {
            foreach (HHBaseObject r in Objects())
                foreach (HHBaseObjectField f in r.Fields.Where(f => f.IsLink))
                {
                    object v = f["Value"];
                    if (!Links(v).Any(l => l.BasebjectPath() == from))
                        continue;
                    Func<HHBaseObjectLink, HHBaseObjectLink> moved = l => l.BasebjectPath() != from ? l
                        : to == null ? new HHBaseObjectLink() : Retargeted(l, to);
                    object value = v is HHBaseObjectLink ? (object)moved((HHBaseObjectLink)v) : null;
                    if (value == null)
                    {
                        HHBaseObjectArrayLink list = new HHBaseObjectArrayLink();
                        list.AddRange(Links(v).Select(moved).Where(l => !string.IsNullOrEmpty(l.TargetPath)));
                        value = list;
                    }
                    if (to == null)
                        Set(f, value);
                    else
                    {
                        f.UpdateValueAndAddIFN(value);
                        f.NotifyAndUpdateVisibility(true);
                    }
                }
        }

        /// <summary>The link pointed at another object's full name, keeping the field it names.</summary>
        static HHBaseObjectLink Retargeted(HHBaseObjectLink l, string to)
        {
            return new HHBaseObjectLink(to + (l.LinkToBaseClass ? "" : "." + l.TargetField_Name));
        }

        static IEnumerable<HHBaseObjectLink> Links(object v)
        {
            return (v is HHBaseObjectArrayLink ? (HHBaseObjectArrayLink)v : new[] { v as HHBaseObjectLink }.AsEnumerable()).Where(l => l != null);
        }

        /// <summary>users: without an event's action (see Connected).</summary>
        static IEnumerable<string> Targets(HHBaseObject o, bool users = false)
        {
            return o.Fields.Where(f => f.IsLink && !(users && f.Name == "EventAction" && o.HandlerName == "CParticleEventDeclaration"))
                .SelectMany(f => Links((object)f["Value"])).Select(l => l.BasebjectPath()).Where(p => p != null);
        }

        /// <summary>
        /// The object, then the objects its links reach (depth first). If internalOnly, within its own
        /// file and without the shared ones (nor what only they reach): those that an object outside
        /// the walk links to, an editor's view object aside. An event's action names the layer that
        /// the event uses: it is no other user of that layer.
        /// </summary>
        static List<HHBaseObject> Connected(HHBaseObject o, bool internalOnly)
        {
            List<HHBaseObject> found = new List<HHBaseObject>(), shared = new List<HHBaseObject>();
            for (int walked = -1; walked < shared.Count; )
            {
                walked = shared.Count;
                found.Clear();
                Stack<HHBaseObject> todo = new Stack<HHBaseObject>();
                todo.Push(o);
                while (todo.Count > 0)
                {
                    HHBaseObject c = todo.Pop();
                    if (c == null || found.Contains(c) || shared.Contains(c) || (internalOnly && c.File != o.File))
                        continue;
                    found.Add(c);
                    foreach (string t in Targets(c).Reverse())
                        todo.Push(Find(t));
                }
                if (internalOnly)
                    shared.AddRange(Objects().Where(r => !found.Contains(r) && !Types.IsEditorData(r.HandlerName)).SelectMany(r => Targets(r, true))
                        .Select(Find).Where(c => c != o && found.Contains(c)).Distinct());
            }
            return found;
        }

        #endregion

        #region Fields

        /// <summary>values: the value list of an enumerated (GTT) field, whose value is an index into it.</summary>
        static void AddField(HHBaseObject o, string name, object value, List<string> values = null)
        {
            HHBaseObjectField f = new HHBaseObjectField { Name = name, ParentObject = o, FieldID = (uint)o.Fields.Count, Category = Types.Category(o.HandlerName, name), Description = "", IsGTT = values != null };
            value = Index(values, value);
            // A file may hold a mode past those the stand-in names: it is named by its index.
            while (values != null && value is int && (int)value >= values.Count)
                values.Add(values.Count.ToString(CultureInfo.InvariantCulture));
            if (values != null)
                f.AddMember("GTTValues", values);
            f.IsLink = value is HHBaseObjectLink || value is HHBaseObjectArrayLink;
            f.IsArray = value is HHBaseObjectArrayLink;
            f.UpdateValueAndAddIFN(value);
            f.UpdateType();
            f.DefaultValue = Clone(value);
            f.Setter = Set;
            f.Getter = Get;
            f.ResetValue = x => { Set(x, Clone(x.DefaultValue)); return true; };
            o.AddField(name, f);
        }

        /// <summary>An enumerated field's value named in text or by the code ("rotate") is its index in the value list.</summary>
        static object Index(List<string> values, object value)
        {
            if (values == null || !(value is string))
                return value;
            int i = values.FindIndex(v => string.Equals(v, (string)value, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                values.Add((string)value);
            return i < 0 ? values.Count - 1 : i;
        }

        static List<string> Values(HHBaseObjectField f)
        {
            return f.IsGTT ? (List<string>)f["GTTValues"] : null;
        }

        /// <summary>
        /// The value goes in, then the field reads it back on the UI thread, as the engine calls it
        /// back: a caller waiting there for the field (an undo or redo) sees it done in its scope.
        /// </summary>
        static void Set(HHBaseObjectField f, object value)
        {
            if (value is HHBaseObjectLink && IsEmpty((HHBaseObjectLink)value))
                value = new HHBaseObjectLink();
            lock (s_Incoming) s_Incoming[f] = Index(Values(f), value);
            // Counted as taken; UpdateFromSource lowers it (DecrementNBFieldValueModificationsIFP).
            f.IncrementNBFieldValueModifications();
            if (DispatcherHelper.UIThread.CheckAccess())
                f.UpdateFromSource(true);
            else
                DispatcherHelper.UIThread.BeginInvoke(new Func<bool, bool>(f.UpdateFromSource), true);
        }

        static bool Get(HHBaseObjectField f)
        {
            object value;
            lock (s_Incoming)
            {
                if (!s_Incoming.TryGetValue(f, out value))
                    return true;
                s_Incoming.Remove(f);
            }
            f.UpdateValueAndAddIFN(value);
            ActionSetField.Register(f);
            lock (s_Lock) s_Modified.Add(f.ParentObject.File);
            f.NotifyAndUpdateVisibility(true);
            return true;
        }

        /// <summary>
        /// No target: no path, or the path "null", the text of an empty link (HHBaseObjectLink.ToString)
        /// that an undone or redone field change parses back into a link.
        /// </summary>
        static bool IsEmpty(HHBaseObjectLink l)
        {
            return string.IsNullOrEmpty(l.TargetPath) || l.TargetPath == "null";
        }

        static bool IsNumbers(object v)
        {
            return v is HHBaseObjectVector<float> || v is HHBaseObjectVector<int> || v is HHBaseObjectVector<uint>;
        }

        static object Clone(object v)
        {
            if (v is HHBaseObjectLink)
                return new HHBaseObjectLink();
            if (v is HHBaseObjectArrayLink)
                return new HHBaseObjectArrayLink();
            if (v is IList)
                return Activator.CreateInstance(v.GetType(), v);
            return v;
        }

        #endregion

        #region Text

        static string ToText(List<HHBaseObject> objects)
        {
            return string.Concat(objects.Select(o => ObjectText.ToString(ToBlock(o, o.File.Path))));
        }

        static ObjectText.Block ToBlock(HHBaseObject o, string filePath)
        {
            ObjectText.Block b = new ObjectText.Block { Type = o.HandlerName, Name = Local + o.Name };
            if (o.Position != new Point())
                b.Fields.Add(new KeyValuePair<string, string>(PositionField, Format(new HHBaseObjectVector<int>(new List<int> { (int)Math.Round(o.Position.X), (int)Math.Round(o.Position.Y) }), filePath)));
            foreach (HHBaseObjectField f in o.Fields)
            {
                string text = Format((object)f["Value"], filePath);
                if (text != null)
                    b.Fields.Add(new KeyValuePair<string, string>(f.Name, text));
            }
            return b;
        }

        static string Format(object v, string filePath)
        {
            if (v is string)
                return ObjectText.Quote((string)v);
            if (v is bool)
                return (bool)v ? "true" : "false";
            if (v is float)
            {
                string s = ((float)v).ToString("R", CultureInfo.InvariantCulture);
                return s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? s + ".0" : s;
            }
            if (v is int || v is uint)
                return Convert.ToString(v, CultureInfo.InvariantCulture);
            if (v is HHBaseObjectLink)
            {
                // An empty link is written unquoted, as the program names it, to read back as a link.
                HHBaseObjectLink l = (HHBaseObjectLink)v;
                return IsEmpty(l) ? "null" : ObjectText.Quote(l.ShortPath(filePath));
            }
            if (v is HHBaseObjectArrayLink)
                return ObjectText.List(((HHBaseObjectArrayLink)v).Select(l => Format(l, filePath)));
            // "{ }" reads back as links: an empty string list takes the typed form of the number vectors.
            if (v is HHBaseObjectVector<string> && ((IList)v).Count == 0)
                return "string0()";
            if (IsNumbers(v))
            {
                IList l = (IList)v;
                string type = v is HHBaseObjectVector<float> ? "float" : v is HHBaseObjectVector<int> ? "int" : "uint";
                return type + l.Count + "(" + string.Join(", ", l.Cast<object>().Select(x => Format(x, filePath))) + ")";
            }
            if (v is IList)
                return ObjectText.List(((IList)v).Cast<object>().Select(x => Format(x, filePath)));
            return v == null ? null : ObjectText.Quote(v.ToString());
        }

        /// <summary>
        /// A field value from its text. The type comes from the text, or from the value the same field
        /// of the same handler already holds where the text alone can't tell ("" for a link, 1 for a float).
        /// </summary>
        static object Parse(string text, object known, string filePath)
        {
            if (text.StartsWith("\""))
            {
                string s = ObjectText.Unquote(text);
                if (known is HHBaseObjectLink || s.StartsWith(Local) || (known == null && NamesObject(s)))
                    return s.Length == 0 || s == "null" ? new HHBaseObjectLink() : new HHBaseObjectLink(s.StartsWith(Local) ? filePath + "/" + s.Substring(Local.Length) : s);
                return s;
            }
            if (text == "true" || text == "false")
                return text == "true";
            if (text.StartsWith("{"))
            {
                List<string> items = ObjectText.Items(text);
                if (known is HHBaseObjectArrayLink || (items.Count == 0 && !(known is IList)) || (items.Count > 0 && items.All(i => i.StartsWith("\"") && (i.StartsWith("\"" + Local) || NamesObject(ObjectText.Unquote(i))))))
                {
                    HHBaseObjectArrayLink links = new HHBaseObjectArrayLink();
                    links.AddRange(items.Select(i => (HHBaseObjectLink)Parse(i, new HHBaseObjectLink(), filePath)));
                    return links;
                }
                if (items.Count > 0 && items[0].Contains("("))
                {
                    List<object> rows = items.Select(i => Parse(i, null, filePath)).ToList();
                    if (rows[0] is HHBaseObjectVector<int>)
                        return new HHBaseObjectVector<HHBaseObjectVector<int>>(rows.Cast<HHBaseObjectVector<int>>().ToList());
                    if (rows[0] is HHBaseObjectVector<uint>)
                        return new HHBaseObjectVector<HHBaseObjectVector<uint>>(rows.Cast<HHBaseObjectVector<uint>>().ToList());
                    return new HHBaseObjectVector<HHBaseObjectVector<float>>(rows.Cast<HHBaseObjectVector<float>>().ToList());
                }
                if (known == null && items.Count > 0 ? items[0].StartsWith("\"") : known is HHBaseObjectVector<string>)
                    return new HHBaseObjectVector<string>(items.Select(ObjectText.Unquote).ToList());
                return Numbers(items, known);
            }
            int open = text.IndexOf('(');
            if (open > 0 && text.EndsWith(")"))
            {
                string type = text.Substring(0, open);
                if (type.StartsWith("string"))
                    return new HHBaseObjectVector<string>(ObjectText.Items(text.Substring(open)).Select(ObjectText.Unquote).ToList());
                return Numbers(ObjectText.Items(text.Substring(open)), type.StartsWith("uint") ? (object)new HHBaseObjectVector<uint>() : type.StartsWith("int") ? (object)new HHBaseObjectVector<int>() : new HHBaseObjectVector<float>());
            }
            if (text == "null")
                return new HHBaseObjectLink();
            return Number(text, known) ?? text;
        }

        /// <summary>A path "file/object" into an object file, loaded or on disk: a link into another file.</summary>
        static bool NamesObject(string s)
        {
            string file = HHBaseObjectLink.FilePathFromFullName(s);
            if (string.IsNullOrEmpty(file))
                return false;
            lock (s_Lock)
                if (HHBaseObjectManager.BaseObjectFiles.ContainsKey(file))
                    return true;
            return System.IO.File.Exists(EditorBackend.VirtualToPhysical(file));
        }

        static object Numbers(List<string> items, object known)
        {
            if (known is HHBaseObjectVector<uint>)
                return new HHBaseObjectVector<uint>(items.Select(i => Convert.ToUInt32(Number(i, 0u))).ToList());
            if (known is HHBaseObjectVector<int> || (!(known is HHBaseObjectVector<float>) && items.All(i => Number(i, null) is int)))
                return new HHBaseObjectVector<int>(items.Select(i => Convert.ToInt32(Number(i, 0))).ToList());
            return new HHBaseObjectVector<float>(items.Select(i => Convert.ToSingle(Number(i, 0f))).ToList());
        }

        static object Number(string text, object known)
        {
            long n;
            if (!(known is float) && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                return known is uint ? (object)(uint)n : (int)n;
            float f;
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? (object)f : null;
        }

        #endregion
    }
}
