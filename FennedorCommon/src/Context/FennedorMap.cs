using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fennedor.Common.Logger;
using Fennedor.Common.Parser;
using Fennedor.Common.Util;

namespace Fennedor.Common.Context
{
    /// <summary>
    /// Key/value map backed by a ConcurrentDictionary, so single reads and writes may come from
    /// several threads; compound operations (check then read, loops over entries) are not atomic.
    /// </summary>
    public class FennedorMap
    {
        private ConcurrentDictionary<string, object> map;

        public FennedorMap()
        {
            map = new ConcurrentDictionary<string, object>();
        }

        /// <summary>
        /// Read-only indexer; a missing key yields null rather than throwing, because it goes
        /// through GetValue.
        /// </summary>
        public virtual object this[string key] {
            get {
                return GetValue(key);
            }
        }

        /// <summary>
        /// Equal when both maps hold the same key set and each value pair is Equals-equal or both
        /// null. Keys are sorted first because dictionary enumeration order is not defined, so two
        /// maps with the same keys could list them differently.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            if (!(obj is FennedorMap))
            {
                return false;
            }
            FennedorMap other = (FennedorMap)obj;
            // Cheap size check first so the key arrays are only built and sorted when the counts
            // match.
            if (this.Count != other.Count)
            {
                return false;
            }

            string[] a1 = GetKeyArray();
            string[] a2 = other.GetKeyArray();

            // check keys
            Array.Sort(a1);
            Array.Sort(a2);
            if (!a1.SequenceEqual(a2))
            {
                return false;
            }

            // check values one after one
            foreach (string k1 in a1)
            {
                object v1 = GetValue(k1);
                object v2 = other.GetValue(k1);
                // Two nulls count as equal; a null on only one side falls through to the next
                // check and fails.
                if (v1 == null && v2 == null)
                {
                    continue;
                }
                // v1.Equals is type-sensitive, so a boxed int 1 and a boxed long 1 are not equal
                // here.
                if (v1 == null || !v1.Equals(v2))
                {
                    return false;
                }
            }

            return true;
        }

        // Use case is, when we compare lists of maps, 
        // and like to find out which maps actually has changed
        public virtual void SplitIntoSameAndDifferentKeys(FennedorMap fennedorMap, FennedorMap sameKeys, FennedorMap differentKeys)
        {
            // Any null argument leaves both output maps untouched instead of throwing.
            if (fennedorMap == null || sameKeys == null || differentKeys == null)
            {
                return;
            }

            // Only keys are recorded, each stored as its own value; values are never compared, so
            // a key whose values differ still lands in sameKeys. A key present on both sides is
            // written twice, once from each loop, which is harmless because SetValue overwrites.
            foreach (KeyValuePair<string, object> me in this.map)
            {
                string k = me.Key;
                if (fennedorMap.HasKey(k))
                {
                    sameKeys.SetValue(k, k);
                    continue;
                }
                differentKeys.SetValue(k, k);
            }

            foreach (KeyValuePair<string, object> me in fennedorMap.map)
            {
                string k = me.Key;
                if (this.HasKey(k))
                {
                    sameKeys.SetValue(k, k);
                    continue;
                }
                differentKeys.SetValue(k, k);
            }
        }

        
        // must have same size and same values for ALL keys 
        // and also must have same keys for each FennedorMap (keys are subset of each FennedorMap)
        public virtual bool EqualsMapBean(FennedorMap fennedorMap)
        {
            // The count check comes first and then both directions are checked, so extra keys on
            // either side are caught even though each one-sided check only walks its own keys.
            if (Count != fennedorMap.Count)
            {
                return false;
            }

            if (!LeftEqualsMapBean(fennedorMap))
            {
                return false;
            }

            return RightEqualsMapBean(fennedorMap);
        }

        public virtual bool EqualsMapBeanIgnoringFields(FennedorMap fennedorMap, params object[] ignoreFields)
        {
            // Ignored fields still count toward Count here, so two maps that differ only by the
            // presence of an ignored key are reported unequal.
            if (Count != fennedorMap.Count)
            {
                return false;
            }

            if (!LeftEqualsMapBeanIgnoringFields(fennedorMap, ignoreFields))
            {
                return false;
            }

            return RightEqualsMapBeanIgnoringFields(fennedorMap, ignoreFields);
        }

        // keys from the left side subset of the keys at the right side
        // with helper function to prevent NullPointerExceptions and to 
        // provide the same keys (subset keys)
        public virtual bool LeftEqualsMapBean(FennedorMap fennedorMap)
        {
            // EMPTY_ARRAY is shared and never written, so every call can use the same instance.
            return LeftEqualsMapBeanIgnoringFields(fennedorMap, EMPTY_ARRAY);
        }

        // keys from the left side subset of the keys at the right side
        // with helper function to prevent NullPointerException and to 
        // provide the same keys (subset keys)
        public virtual bool LeftEqualsMapBeanIgnoringFields(FennedorMap fennedorMap, params object[] ignoreFields)
        {
            // Checks that every key of this map, except those in ignoreFields, has an equal value
            // in the other map. Keys present only on the other side are not examined. A key
            // missing on the other side reads as null, so it matches when this side's value is
            // also null.
            if (this == fennedorMap)
            {
                return true;
            }
            if (fennedorMap == null)
            {
                return false;
            }
            if (map == null)
            {
                if (fennedorMap.map != null)
                {
                    return false;
                }
            }
            else
            {
                if (fennedorMap.map == null)
                {
                    return false;
                }
                // An empty left side is trivially a subset, so this returns true before the other
                // map's emptiness is looked at.
                if ((this.IsEmpty()))
                {
                    return true;
                }
                if ((fennedorMap.IsEmpty()))
                {
                    return false;
                }
                bool lenResult = true;
                foreach (KeyValuePair<string, object> me in map)
                {
                    object k = me.Key; 
                    // Array.IndexOf uses object.Equals, so ignoreFields entries must be strings to
                    // match a key; a non-string entry never matches.
                    if (Array.IndexOf(ignoreFields, k) < 0)
                    {
                        object v1 = me.Value; 
                        object v2 = fennedorMap.GetValue(k.ToString());
                        // same value => true
                        if (v1 == null && v2 == null)
                        {
                            continue;
                        } 
                        if (v1 == null || !v1.Equals(v2))
                        {
                            lenResult = false;
                            break;
                        }
                     }
                }
                if (!lenResult)
                {
                    return false;
                }  
            }
            return true;
        }
        
        // keys from the right side subset of the keys at the left side
        // with helper function to prevent NullPointerExceptions and to 
        // provide the same keys (subset keys)
        public virtual bool RightEqualsMapBean(FennedorMap fennedorMap)
        {
            return RightEqualsMapBeanIgnoringFields(fennedorMap, EMPTY_ARRAY);
        }

        // keys from the right side subset of the keys at the left side
        // with helper function to prevent NullPointerException and to 
        // provide the same keys (subset keys)
        public virtual bool RightEqualsMapBeanIgnoringFields(FennedorMap fennedorMap, params object[] ignoreFields)
        {
            // Mirror of the left-side check: walks the other map's keys and looks each one up in
            // this map.
            if (this == fennedorMap)
            {
                return true;
            }
            if (fennedorMap == null)
            {
                return false;
            }
            if (map == null)
            {
                if (fennedorMap.map != null)
                {
                    return false;
                }
            }
            else
            {
                if (fennedorMap.map == null)
                {
                    return false;
                }
                // An empty right side is trivially a subset of this map.
                if ((fennedorMap.IsEmpty()))
                {
                    return true;
                }
                if ((this.IsEmpty()))
                {
                    return false;
                }
                bool lenResult = true;
                foreach (KeyValuePair<string, object> me in fennedorMap.map)
                {
                    object k = me.Key;
                    if (Array.IndexOf(ignoreFields, k) < 0)
                    {
                        // v1 comes from the other map here, so the roles are swapped compared with
                        // the left-side check.
                        object v1 = me.Value;
                        object v2 = this.GetValue(k.ToString());
                        // same value => true
                        if (v2 == null && v1 == null)
                        {
                            continue;
                        } 
                        if (v1 == null || !v1.Equals(v2))
                        {
                            lenResult = false;
                            break;
                        }
                    }
                }
                if (!lenResult)
                {
                    return false;
                } 
            }
            return true;
        }
        
        // must have same size and same values for ALL keys 
        // and also must have same keys for each FennedorMap (keys are subset of each FennedorMap)
        public virtual bool EqualsStringMapBean(FennedorMap fennedorMap)
        {
            if (Count != fennedorMap.Count)
            {
                return false;
            }

            if (!LeftEqualsStringMapBean(fennedorMap))
            {
                return false;
            }

            return RightEqualsStringMapBean(fennedorMap);
        }

        /// <summary>
        /// Unlike EqualsStringMapBean there is no Count check, so with ignored fields the result
        /// depends only on the non-ignored keys of both sides.
        /// </summary>
        public virtual bool EqualsStringMapBeanIgnoringFields(FennedorMap fennedorMap, params object[] ignoreFields)
        { 
            if (!LeftEqualsStringMapBeanIgnoringFields(fennedorMap, ignoreFields))
            {
                return false;
            }
            return RightEqualsStringMapBeanIgnoringFields(fennedorMap, ignoreFields);
        }

        // keys from the left side subset of the keys at the right side
        // with helper function to prevent NullPointerExceptions and to 
        // provide the same keys (subset keys)
        public virtual bool LeftEqualsStringMapBean(FennedorMap fennedorMap)
        {
            return LeftEqualsStringMapBeanIgnoringFields(fennedorMap, EMPTY_ARRAY);
        }

        // keys from the left side subset of the keys at the right side
        // with helper function to prevent NullPointerExceptions and to 
        // provide the same keys (subset keys)
        public virtual bool LeftEqualsStringMapBeanIgnoringFields(FennedorMap fennedorMap, params object[] ignoreFields)
        {
            // Same subset check as LeftEqualsMapBeanIgnoringFields, but values that differ by type
            // are compared again by their ToString text.
            if (this == fennedorMap)
            {
                return true;
            }
            if (fennedorMap == null)
            {
                return false;
            }
            if (map == null)
            {
                if (fennedorMap.map != null)
                {
                    return false;
                }
            }
            else
            {
                if (fennedorMap.map == null)
                {
                    return false;
                }
                if ((this.IsEmpty()))
                {
                    return true;
                }
                if ((fennedorMap.IsEmpty()))
                {
                    return false;
                }
                bool lenResult = true;
                foreach (KeyValuePair<string, object> me in map)
                {
                    object k = me.Key;
                    if (Array.IndexOf(ignoreFields, k) < 0)
                    {
                        object v1 = me.Value;
                        object v2 = fennedorMap.GetValue(k.ToString());
                        // same value => true
                        if (v1 == null && v2 == null)
                        {
                            continue;
                        } 
                        if (v1 == null && v2 != null)
                        {
                            lenResult = false;
                            break;
                        }
                        if (v1 != null)
                        {
                            bool equal = v1.Equals(v2);
                            // if format is not equal (int, long, float) then serialize value into string and check again
                            if (!equal)
                            {
                                // Worked example: an int 5 and a long 5 are not Equals-equal, but
                                // both print "5", so they match here. A string "5" also matches a
                                // number 5. A non-null value never matches a missing or null
                                // value, because a string does not equal null.
                                equal = v1.ToString().Equals((v2 == null) ? null : v2.ToString());
                                if (!equal)
                                {
                                    lenResult = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!lenResult)
                {
                    return false;
                }  
            }
            return true;
        }

        // keys from the right side subset of the keys at the left side
        // with helper function to prevent NullPointerExceptions and to 
        // provide the same keys (subset keys)
        public virtual bool RightEqualsStringMapBean(FennedorMap fennedorMap)
        {
            return RightEqualsStringMapBeanIgnoringFields(fennedorMap, EMPTY_ARRAY);
        }

        // keys from the right side subset of the keys at the left side
        // with helper function to prevent NullPointerExceptions and to 
        // provide the same keys (subset keys)
        public virtual bool RightEqualsStringMapBeanIgnoringFields(FennedorMap fennedorMap, params object[] ignoreFields)
        {
            // Mirror of LeftEqualsStringMapBeanIgnoringFields with the other map's keys driving
            // the loop.
            if (this == fennedorMap)
            {
                return true;
            }
            if (fennedorMap == null)
            {
                return false;
            }
            if (map == null)
            {
                if (fennedorMap.map != null)
                {
                    return false;
                }
            }
            else
            {
                if (fennedorMap.map == null)
                {
                    return false;
                }
                if ((fennedorMap.IsEmpty()))
                {
                    return true;
                }
                if ((this.IsEmpty()))
                {
                    return false;
                }
                bool lenResult = true;
                foreach (KeyValuePair<string, object> me in fennedorMap.map)
                {
                    object k = me.Key;
                    if (Array.IndexOf(ignoreFields, k) < 0)
                    {
                        object v1 = me.Value;
                        object v2 = this.GetValue(k.ToString());
                        // same value => true
                        if (v2 == null && v1 == null)
                        {
                            continue;
                        } 
                        if (v1 == null && v2 != null)
                        {
                            lenResult = false;
                            break;
                        }
                        if (v1 != null)
                        { 
                            bool equal = v1.Equals(v2);
                            // if format is not equal (int, long, float) then serialize value into string and check again
                            if (!equal)
                            {
                                equal = v1.ToString().Equals((v2 == null) ? null : v2.ToString());
                                if (!equal)
                                {
                                    lenResult = false;
                                    break;
                                }
                            } 
                        }
                    } 
                }
                if (!lenResult)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Built from the contents, as Equals compares them, so equal maps give equal hash codes.
        /// The entries are summed, so their order does not matter.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (KeyValuePair<string, object> me in this.map)
            {
                hash += me.Key.GetHashCode() * 31 + (me.Value == null ? 0 : me.Value.GetHashCode());
            }
            return hash;
        }

        public virtual bool HasKey(string key)
        {
            return map.ContainsKey(key);
        }

        /// <summary>
        /// Returns null both for a missing key and for a key stored with a null value. A null key
        /// makes ContainsKey throw, which the catch turns into null.
        /// </summary>
        public virtual object GetValue(string key)
        {
            try
            {
                if (!HasKey(key))
                {
                    return null;
                }
                return map[key];
            }
            catch (Exception )
            {
            }
            return null;
        }

        /// <summary>
        /// A key stored with null returns null, not defaultValue; the default is used only when the
        /// key is absent or the lookup throws.
        /// </summary>
        public virtual object GetValueOrDefault(string key, object defaultValue)
        {
            try
            {
                if (!HasKey(key))
                {
                    return defaultValue;
                }
                return map[key];
            }
            catch (Exception )
            {
            }
            return defaultValue;
        }

        /// <summary>
        /// Only bool values and strings that Convert.ToBoolean accepts, such as "true" or "False",
        /// give a result. Any other type, like an int 1, gives defaultValue, and so does an
        /// unparseable string, through the catch.
        /// </summary>
        public virtual bool GetBoolValueOrDefault(string key, bool defaultValue)
        {
            try
            {
                if (!HasKey(key))
                {
                    return defaultValue;
                }
                object o = map[key];
                if (o == null)
                {
                    return defaultValue;
                }
                if (o is bool)
                {
                    return (bool)o;
                }
                if (o is string)
                {
                    return Convert.ToBoolean(o.ToString());
                }
                return defaultValue;
            }
            catch (Exception)
            {
            }
            return defaultValue;
        }


        /// <summary>
        /// A null value is not IConvertible, so o.ToString() throws and the catch returns
        /// defaultValue. Convert.ToInt32 rounds doubles to the nearest even number (2.5 gives 2,
        /// 3.5 gives 4), and values out of the int range overflow into the catch.
        /// </summary>
        public virtual int GetIntValueOrDefault(string key, int defaultValue)
        {
            try
            {
                if (!HasKey(key))
                {
                    return defaultValue;
                }
                object o = map[key];
                if (o is IConvertible)
                {
                    return Convert.ToInt32(o);
                }
                return Convert.ToInt32(o.ToString());
            }
            catch (Exception )
            {
            }
            return defaultValue;
        }

        public virtual long GetLongValueOrDefault(string key, long defaultValue)
        {
            try
            {
                if (!HasKey(key))
                {
                    return defaultValue;
                }
                // Convert.ToInt64(null) returns 0, so a key stored with null yields 0 rather than
                // defaultValue.
                return Convert.ToInt64(map[key]);
            }
            catch (Exception )
            { 
            }
            return defaultValue;
        }

        public virtual double GetDoubleValueOrDefault(string key, double defaultValue)
        {
            try
            {
                if (!HasKey(key))
                {
                    return defaultValue;
                }
                // As with the long version, a null value yields 0.0 instead of defaultValue.
                return Convert.ToDouble(map[key]);
            }
            catch (Exception )
            {
            }
            return defaultValue;
        }
 
        public virtual string GetStringValueOrDefault(string key, string defaultValue)
        {
            try
            {
                if (!HasKey(key))
                {
                    return defaultValue;
                }
                object o = map[key];
                if (o == null)
                {
                    return defaultValue;
                }
                return o.ToString();
            }
            catch (Exception )
            {
            }
            return defaultValue;
        }

        public virtual FennedorMap GetFennedorMap(string key)
        {
            try
            {
                if (!map.ContainsKey(key))
                {
                    return null;
                }
                // A value of another type makes the cast throw, and the catch returns null.
                return (FennedorMap)map[key];
            }
            catch (Exception )
            {
            }
            return null;
        }

        /// <summary>
        /// If the key holds a non-FennedorMap value, GetFennedorMap returns null and that value is replaced
        /// by a new empty map. The get-then-set is not atomic, so two threads can each create a map
        /// and one of them is lost.
        /// </summary>
        public virtual FennedorMap GetOrCreateFennedorMap(string key)
        {
            FennedorMap fennedorMap = this.GetFennedorMap(key);
            if (fennedorMap == null)
            {
                fennedorMap = new FennedorMap();
                SetValue(key, fennedorMap);
            }
            return fennedorMap;
        }

        public virtual void SetValue(string key, Object value)
        {
            try
            {
                // A null key throws ArgumentNullException, which is logged and swallowed; callers
                // get no signal that the write failed.
                map[key] = value;
            }
            catch (Exception e)
            {
                FennedorLogger.LogException(e);
            }
        }

        public virtual void SetBlob(string key, Object value)
        {
            try
            {
                // The value is wrapped in a BlobValue, so the typed getters and the string
                // comparisons see the wrapper and not the raw value.
                map[key] = new BlobValue(value);
            }
            catch (Exception e)
            {
                FennedorLogger.LogException(e);
            }
        }

        /// <summary>
        /// With no keys given, every key of fennedorMap is copied. A named key missing from fennedorMap
        /// throws KeyNotFoundException to the caller, since nothing here catches it.
        /// </summary>
        public virtual void SetValues(FennedorMap fennedorMap, params string[] keys)
        {
            if (keys == null || keys.Length == 0)
            {
                keys = fennedorMap.map.Keys.ToArray<string>();
            }
            foreach (string key in keys)
            {
                map[key] = fennedorMap.map[key];
            }
        }

        public virtual void SetValueIfNotExisting(string key, Object value)
        {
            if (key == null)
            {
                return;
            }
            // Contains-then-write is not atomic; a concurrent writer may still win between the
            // check and the assignment.
            if (map.ContainsKey(key))
            {
                return;
            }
            map[key] = value;
        }

        public virtual void Remove(string key)
        {
            object o = null;
            map.TryRemove(key, out o);
        }

        /// <summary>
        /// Return a read only set of the keys in use.
        /// Be sure to just return a copy of all keys
        /// because the returned key set will be dynamic if
        /// the underlying map changes
        /// </summary>
        public virtual ICollection<string> Keys
        {
            // The summary asks for a copy: ConcurrentDictionary.Keys returns a snapshot
            // collection, so later changes to the map do not show up in it.
            get { return map.Keys; }
        }

        /// <summary>
        /// Return the underlying map
        /// </summary>
        public virtual IDictionary<string, object> Map
        {
            get
            { 
                // Exposes the live dictionary; writes through it bypass any override of SetValue
                // in a derived class, including the ordered key list of FennedorLinkedMap.
                return map;
            }
        }


        /// <summary>
        /// Return a read only array of the keys in use.
        /// Be sure to just return a copy of all keys
        /// because the returned key set will be dynamic if
        /// the underlying map changes
        /// </summary>
        public virtual string[] GetKeyArray()
        {
            return map.Keys.ToArray();
        }

        /// <summary>
        /// Return a list of the keys in use.
        /// Be sure to just return a copy of all keys
        /// because the returned key set will be dynamic if
        /// the underlying map changes
        /// </summary>
        public virtual List<string> GetKeyList()
        {
            return map.Keys.ToList();
        }

        /// <summary>
        /// Add all values from the given map to this Map
        /// </summary>
        public virtual void Add(FennedorMap fennedorMap)
        {
            // The key array is a snapshot; a key removed from the source map after the snapshot
            // makes the indexer throw KeyNotFoundException.
            foreach (string key in fennedorMap.GetKeyArray())
            {
                map[key] = fennedorMap.map[key];
            }
        }

        /// <summary>
        /// Clone method which returns a shallow copy of the FennedorMap
        /// </summary>
        /// <returns></returns>
        public virtual FennedorMap Clone()
        {
            // Values are shared with the source map, so nested maps and lists are the same
            // instances in both.
            FennedorMap result = new FennedorMap();
            result.Add(this);
            return result;
        }

        /// <summary>
        /// Clone method which returns a deep clone of the FennedorMap
        /// </summary>
        /// <remarks>
        /// values which are not Maps ie do not implement FennedorMap 
        /// or values which are not Lists or IList
        /// or values which are not FennedorMaps in Lists
        /// </remarks>
        /// <returns></returns>
        public virtual FennedorMap DeepClone()
        {
            // Nested FennedorMaps are deep-cloned recursively, lists are rebuilt item by item through
            // CloneObj, ICloneable values use their own Clone, and any other value is shared by
            // reference. A map that contains itself, directly or indirectly, recurses without end.
            FennedorMap result = new FennedorMap();
            foreach (var pair in map)
            {
                string k = pair.Key; 
                object v = pair.Value;
                if (v == null)
                {
                    result.SetValue(k, null);
                }
                else if (v is FennedorMap)
                {
                    result.SetValue(k, ((FennedorMap)v).DeepClone());
                }
                else if (v is IList)
                {
                    IList list = (IList)v;
                    // Starts from an empty list of the same kind so that the item-by-item loop
                    // below produces the only copy of each element.
                    IList clonedList = CollectionUtil.CloneEmpty(list);
                    foreach (var item in list)
                    {
                        object _item = CloneObj(item);
                        clonedList.Add(_item);
                    }
                    result.SetValue(k, clonedList);
                }
                else if (v is ICloneable)
                {
                    result.SetValue(k, ((ICloneable)v).Clone());
                }
                else
                {
                    result.SetValue(k, v);
                }
            }
            return result;
        }

        public bool ContainsValue(string value)
        {
            return ContainsValue(value, StringComparison.Ordinal); // case sensitive search
        }

        /// <summary>
        /// Only OrdinalIgnoreCase selects the case-insensitive path; every other StringComparison
        /// value is handled as case-sensitive. Values are matched on their ToString text, and keys
        /// are never searched.
        /// </summary>
        public bool ContainsValue(string containsValue, StringComparison comparison)
        {
            foreach (var kv in map)
            {
                object value = kv.Value;
                if (value == null)
                {
                    continue;
                } 
                if (comparison == StringComparison.OrdinalIgnoreCase)
                {
                    if (StringUtil.ContainsIgnoreCase(value.ToString(), containsValue))
                    {
                        return true;
                    }
                    continue;
                }
                if (StringUtil.Contains(value.ToString(), containsValue))
                {
                    return true;
                }
            }
            return false;
        }

        private object CloneObj(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            if (obj is FennedorMap)
            {
                return ((FennedorMap)obj).DeepClone();
            }
            if (obj is IList)
            {
                IList list = (IList)obj;
                // As in DeepClone, starts from an empty list of the same kind so that each cloned
                // item is added once.
                IList clonedList = CollectionUtil.CloneEmpty(list);
                foreach (var item in list)
                {
                    object _item = CloneObj(item);
                    clonedList.Add(_item);
                }
                return clonedList;
            }
            if (obj is ICloneable)
            {
                return ((ICloneable)obj).Clone();
            }
            return obj;
        }

        public virtual void Clear()
        {
            map.Clear();
        }

        /// <summary>
        /// Return true if the FennedorMap is empty.
        /// Derived classes may decide to filter
        /// certain keys that are always in the Map. In this case
        /// IsEmpty() can return true even if the map is not EMPTY, 
        /// because in the map are other entries (the keys should be filtered)
        /// </summary>
        /// <returns></returns>
        public virtual bool IsEmpty()
        {
            // Virtual so that derived maps can hide internal keys; the comparison methods call it,
            // so such an override changes their results as well.
            return map.Count <= 0; 
        }

        /// <summary>
        /// Return the size of the FennedorMap
        /// Derived classes may decide to filter and
        /// size may return the number of non filtered key
        /// </summary>
        /// <returns></returns>
        public virtual int Count
        {
            get { return map.Count; }
        }

        /// <summary>
        /// Representing the FennedorMap as String
        /// content is something like: [key=value,key=value,..]
        /// </summary>
        public override string ToString()
        {
           // Enumeration order of the dictionary is not defined, so the output order can vary
           // between runs. Null values print as nothing, as in "a=".
           StringBuilder sb = new StringBuilder();
            int len = 0;
            foreach (var pair in map)
            {
               if (len > 0)
               {
                  sb.Append(",");
               }
               string key = pair.Key;
               object val = pair.Value;
               sb.Append(key);
               sb.Append("=");
               sb.Append(val);
               len++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Representing the FennedorMap as multiple lines of key=value,
        /// nested maps are indented
        /// </summary>
        /// <remarks>
        /// only works for map values of type
        /// String,
        /// List of Strings,
        /// List of FennedorMap,
        /// List of Object
        /// FennedorMap
        /// otherwise toString() is called
        /// </remarks>
        public virtual string ToStringLines(int indent = 0)
        {
            string pre1 = "";
            for (int i = 0; i < indent; i++)
            {
                // Builds the indent prefix one space per level; nested maps add 2 per level.
                pre1 += " ";
            }
            string result = ""; 
            foreach (var pair in map)
            { 
                // The prefix is written here once for each entry.
                result += pre1;
                string key = pair.Key;
                object val = pair.Value; 
                if (val == null)
                {
                    result += key + ("=null\n");
                }
                else
                {
                    if (val is FennedorMap)
                    {
                        FennedorMap _val = (FennedorMap)val;
                        string s1 = key + "\n" + _val.ToStringLines(indent + 2);
                        result += s1;
                        result += "\n";
                    }
                    else if (val is List<Object>)
                    {
                        List<Object> valList = (List<Object>)val;
                        result += key + "=";
                        foreach (Object item in valList)
                        {
                            if (item is FennedorMap)
                            {
                                FennedorMap _item = (FennedorMap)item;
                                string s2 = pre1 + key + "\n" + _item.ToStringLines(indent + 2);
                                result += s2;
                                result += "\n";
                            }
                            else
                            {
                                // A null item is written as null.
                                result += item == null ? "null" : item.ToString();
                            }
                            result += ";";
                        }
                        result += "\n";
                    }
                    else if (val is List<string>)
                    {
                        List<string> valList = (List<string>)val;
                        result += key + "=";
                        foreach (var item in valList)
                        {
                            result += item;
                            result += ";";
                        }
                        result += "\n";
                    }
                    else if (val is List<FennedorMap>)
                    {
                        List<FennedorMap> valList = (List<FennedorMap>)val;
                        result += key + "=";
                        foreach (var item in valList)
                        {
                            string s3 = pre1 + key + "\n" + item.ToStringLines(indent + 2);
                            result += s3 ;
                            result += "\n";
                            result += ";";
                        }
                        result += "\n";
                    }
                    else
                    {
                        result += key + "=" + ((val == null) ? null : val.ToString());
                        result += "\n";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The output is plain concatenation with no separators, so key "ab" with value "c"
        /// produces the same text as key "a" with value "bc". Byte arrays are turned into hex so
        /// that their content is compared rather than their type name.
        /// </summary>
        public String ToStringForCompare(List<string> matchKeyList)
        {
            if (matchKeyList == null)
            {
                FennedorLogger.LogWarn("FennedorMap.ToStringForCompare without matchKeyList");
            }
            StringBuilder sb = new StringBuilder();
            if (matchKeyList != null && matchKeyList.Count > 0)
            {
                foreach (string key in matchKeyList)
                {
                    sb.Append(key);
                    // Each listed key must exist; a missing key throws KeyNotFoundException.
                    object val = map[key];
                    if (val != null)
                    {
                        if (val is byte[])
                        {
                            String hexB = StringUtil.ByteArrayToHexString((byte[])val);
                            sb.Append(hexB);
                        }
                        else
                        {
                            sb.Append(val);
                        }
                    }
                }
                return sb.ToString();
            }
            // Without a key list the order follows dictionary enumeration, which is undefined, so
            // two equal maps can still produce different strings.
            foreach (KeyValuePair<string, object> me in map)
            {
                string key = me.Key;
                sb.Append(key);
                object val = me.Value;
                if (val != null)
                {
                    if (val is byte[])
                    {
                        String hexB = StringUtil.ByteArrayToHexString((byte[])val);
                        sb.Append(hexB);
                    }
                    else
                    {
                        sb.Append(val);
                    }
                }
            }
            return sb.ToString();
        }

        private static object[] EMPTY_ARRAY = new object[0];

    }

}
