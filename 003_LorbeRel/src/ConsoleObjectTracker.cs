/*
 * Keeps a top-level list of named objects for a console view, and builds per-object lists of
 * reflection trackers on demand through GetMembers. The member lists are built once and then
 * cached in MemberTrackers. Each tracker reads its value live on every access, so displayed values
 * follow the object without being rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LorbeRel
{
    public class ConsoleObjectTracker
    {
        /// <summary>
        /// Top-level entries, each a ValueTracker wrapping a registered object.
        /// </summary>
        public List<MemberTracker> TrackingObjects = new List<MemberTracker>();

        /// <summary>
        /// Cached member lists keyed by the inspected object, filled lazily by GetMembers.
        /// </summary>
        public Dictionary<object, List<MemberTracker>> MemberTrackers = new Dictionary<object, List<MemberTracker>>();

        /// <summary>
        /// 新增追蹤物件，若物件已存在則會先移除後再新增
        /// </summary>
        public void AddObject(object obj, string name = ""){
            // An empty name falls back to the runtime type name, for example "List`1" for a
            // List<int>.
            string n = !name.IsNullOrEmpty() ? name : obj.GetType().Name;
            // Matching uses reference equality, so re-adding the same instance replaces its entry
            // instead of duplicating it.
            RemoveObject(obj);
            TrackingObjects.Add(new ValueTracker(obj,n));
        }

        /// <summary>
        /// 移除追蹤物件
        /// </summary>
        public void RemoveObject(object obj){
            // Only the first entry for the object is removed.
            MemberTracker tracker = TrackingObjects.FirstOrDefault(t=>t.Object == obj);
            if (tracker != null) {
                TrackingObjects.Remove(tracker);
            }
        }

        /// <summary>
        /// 清除追蹤物件與成員
        /// </summary>
        public void ClearData(){
            TrackingObjects.Clear();
            MemberTrackers.Clear();
        }

        /// <summary>
        /// 新增成員追縱器，若物件已存在則會先移除後再新增；此函式只能對有記憶體記址的物件新增
        /// </summary>
        public void AddMemberTracker(object obj){
            // Dropping the old list first keeps the Add below from throwing on a duplicate key.
            RemoveMemberTracker(obj);
            List<MemberTracker> Trackers = new List<MemberTracker>();

            // Takes public properties and fields, static ones included. Write-only properties and
            // indexers are left out because they have nothing to show without an index.
            foreach (var info in obj.GetType().GetProperties().Where((info)=>info.CanRead && info.GetIndexParameters().Length == 0).ToArray()){
                Trackers.Add(new PropertyTracker(obj, null, info));
            }

            // GetFields() with no flags returns public instance and static fields, matching the
            // property scan.
            foreach (var info in obj.GetType().GetFields()){
                Trackers.Add(new FieldTracker(obj, null, info));
            }
            // OrderByDescending is stable, so reference-typed members come first and each group
            // keeps the order reflection returned.
            MemberTrackers.Add(obj, Trackers.OrderByDescending(t=>t.IsClass).ToList());
        }

        /// <summary>
        /// 移除成員追縱器
        /// </summary>
        /// <param name="obj"></param>
        public void RemoveMemberTracker(object obj){
            if (MemberTrackers.ContainsKey(obj)) {
                MemberTrackers.Remove(obj);
            }
        }

        /// <summary>
        /// 取得追蹤物件內的物件;
        /// 當父物件不包含 Null 並且不存在時會先新增成員追蹤,
        /// 當父物件為 null 將返回最上層的追蹤列表
        /// </summary>
        /// <param name="parent">父物件</param>
        public List<MemberTracker> GetMembers(object parent = null){
            // Null means the root level, which is never cached in MemberTrackers.
            if (parent == null) return TrackingObjects;
            // The first request for an object builds and caches its trackers, and later calls
            // reuse them.
            if(!MemberTrackers.ContainsKey(parent))AddMemberTracker(parent);
            return MemberTrackers[parent];
        }
    }

    public abstract class MemberTracker
    {
        public object ParentObject;
        public MemberTracker Parent;

        public abstract string Name{ get;}

        public abstract object Object{ get;}

        /// <summary>
        /// Text shown for the member: empty for null, otherwise the value's ToString.
        /// </summary>
        public virtual string Value{
            get {
                if (Object == null) return "";
                return Object.ToString();
            }
        }
        /// <summary>
        /// Tells a view whether the member can be opened as a nested object.
        /// </summary>
        public abstract bool IsClass{ get;}
    }

    public class ValueTracker : MemberTracker
    {
        public string _name;

        public ValueTracker(object obj, string name){
            ParentObject = obj;
            _name = name;
        }

        public override string Name {
            get {
                return _name;
            }
        }

        public override object Object {
            get {
                return ParentObject;
            }
        }

        /// <summary>
        /// Top-level entries always report true so they can be expanded.
        /// </summary>
        public override bool IsClass{
            get {
                return true;
            }
        }
    }

    public class PropertyTracker : MemberTracker
    {
        public PropertyInfo Info;

        public PropertyTracker(object obj, MemberTracker parent, PropertyInfo info){
            ParentObject = obj;
            Parent = parent;
            Info = info;
        }

        public override string Name {
            get {
                return Info.Name;
            }
        }

        public override object Object {
            get {
                // The getter runs on each read, so any exception it throws reaches the caller of
                // Object or Value.
                return Info.GetValue(ParentObject, null);
            }
        }

        public override bool IsClass{
            get {
                // Strings are excluded, so they show as plain values even though string is a
                // class. Arrays count as classes.
                return Info.PropertyType.IsClass && Info.PropertyType != typeof(string);
            }
        }
    }

    public class FieldTracker : MemberTracker
    {
        public FieldInfo Info;
        public FieldTracker(object obj, MemberTracker parent, FieldInfo info){
            ParentObject = obj;
            Parent = parent;
            Info = info;
        }

        public override string Name {
            get {
                return Info.Name;
            }
        }


        public override object Object {
            get {
                // The current field value is read on every access.
                return Info.GetValue(ParentObject);
            }
        }

        public override bool IsClass {
            get {
                return Info.FieldType.IsClass && Info.FieldType != typeof(string);
            }
        }
    }
}
