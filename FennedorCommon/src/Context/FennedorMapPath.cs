/*
 * Resolves dotted lookup paths against nested data. A path string is split by
 * FennedorMapPathParser into FennedorMapPathItem steps, each carrying a type, a trimmed key and an
 * optional match value. GetValue walks these steps through the maps and lists of maps held in a
 * FennedorMap. GetValueByReflection first tries that walk and, when it yields null, starts again
 * from a class found by name in an assembly or from the current context, session or settings, then
 * follows public methods, properties and map keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Fennedor.Common.Parser;
using Fennedor.Common.Util;

namespace Fennedor.Common.Context
{
    /// <summary>
    /// One parsed step of a path: its kind, its key with surrounding whitespace trimmed, and for
    /// list steps the value that an element's key must equal.
    /// </summary>
    public class FennedorMapPathItem
    {
        private FennedorMapPathType fennedorMapPathType;
        private string key;
        private object value;

        public FennedorMapPathItem(FennedorMapPathType fennedorMapPathType, string key)
            : this(fennedorMapPathType, key, null) { }
        public FennedorMapPathItem(FennedorMapPathType fennedorMapPathType, string key, object value)
        {
            this.fennedorMapPathType = fennedorMapPathType;
            // A null key stays null; the Key setter does not trim.
            if (key != null)
            {
                this.key = key.Trim();
            }
            this.value = value;
        }

        public FennedorMapPathType FennedorMapPathType
        {
            get { return fennedorMapPathType; }
        }

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public bool ContextKey
        {
            // Case-insensitive tests for the three special root names, used by
            // GetValueByReflection when no class of that name exists.
            get
            {
                return StringUtil.EqualsIgnoreCase("$context", key);
            }
        }

        public bool SessionKey
        {
            get
            {
                return StringUtil.EqualsIgnoreCase("$session", key);
            }
        }

        public bool SettingsKey
        {
            get
            {
                return StringUtil.EqualsIgnoreCase("$settings", key);
            }
        }
    }
    // FennedorMapPath syntax
    // 1) Use listin ${list} for [key=value,key=value,...] list, $context (FennedorContext.CurrentContext), $settings (FennedorContext.CurrentContext.Settings), $session (FennedorContext.CurrentContext.Session)
    // 2) context and settings, session are default reference instances
    // 3) path key in next path is matched to array element defined in the spec in next path
    //    for example, $context.settings.[key=foo].value
    //        for ${list} = [key=foo, value=1, key=bar, value=3], value 1 is returned
    // if key items like paging is defined session map,
    //    ${paging.startIndex} becomes $context.session.paging.startIndex
    // so StringUtil.ReplaceKeyFennedorMapPathSyntax translated will be applied for sessionmap and stdmap when requesting
    public class FennedorMapPath
    {
        private List<FennedorMapPathItem> fennedorMapPathList;

        public FennedorMapPath(string path) 
        {
            // Parsing happens once here; GetValue and GetValueByReflection reuse the resulting
            // item list, so one instance can be evaluated against many maps.
            fennedorMapPathList = new List<FennedorMapPathItem>();
            FennedorMapPathParser mapPathParser = new FennedorMapPathParser();
            mapPathParser.Parse(path);
            fennedorMapPathList = mapPathParser.GetFennedorMapPathList();
        }

        public List<FennedorMapPathItem> GetFennedorMapPathList()
        {
            return fennedorMapPathList;
        }

        public object GetValue(FennedorMap fennedorMap)
        {
            // An empty path gives null rather than the map itself.
            if (fennedorMapPathList == null || fennedorMapPathList.Count <= 0)
            {
                return null;
            }

            // Example: with root {settings: [{key: foo, value: 1}, {key: bar, value: 3}]} and the
            // items settings, key with match value foo, and value, the walk goes from the map to
            // the list, from the list to the first element whose key equals foo, and from that
            // element to 1.
            object currentValue = fennedorMap;
            foreach (FennedorMapPathItem item in fennedorMapPathList)
            {
                // This also covers a null root map.
                if (currentValue == null)
                {
                    return null;
                }

                switch (item.FennedorMapPathType)
                {
                    case FennedorMapPathType.KEY:
                        // A string value is taken as the name of another key in the root map, not
                        // in the current value: with root {a: "b", b: {c: 1}}, the items a then c
                        // give 1.
                        if (currentValue is string)
                        {
                            currentValue = fennedorMap.GetValue(currentValue.ToString());
                        }
                        if (currentValue is FennedorMap)
                        {
                            object obj = ((FennedorMap)currentValue).GetValue(item.Key);
                            if (obj == null)
                            {
                                return null;
                            }
                            else
                            {
                                currentValue = obj;
                            }
                        }
                        else if (currentValue is List<object>)
                        {
                            // A list step without a match value gives null; otherwise the first
                            // map element whose value under the item's key Equals the match value
                            // is chosen, so a string "1" does not match a stored integer 1, and
                            // elements that are not maps are skipped.
                            if (StringUtil.IsEmptyOrNull(item.Value))
                            {
                                return null;
                            }
                            List<object> currentValueList = (List<object>)currentValue;
                            currentValue = null;
                            foreach (object currentValueElement in currentValueList)
                            {
                                if (currentValueElement is FennedorMap)
                                {
                                    object obj = ((FennedorMap)currentValueElement).GetValue(item.Key);
                                    if (item.Value.Equals(obj))
                                    {
                                        currentValue = currentValueElement;
                                        break;
                                    }
                                }
                            }
                            if (currentValue == null)
                            {
                                return null;
                            }
                        }
                        // A value that is neither a string, a map nor a list passes through KEY
                        // steps unchanged, as does any value for items of other types.
                        break;
                    default:
                        break;
                }
            }

            return currentValue;
        }

        public object GetValueByReflection(Assembly executingAssembly, FennedorMap fennedorMap)
        {
            // The map walk wins whenever it returns non-null; otherwise the path is resolved from
            // scratch, and its first item names a starting object rather than a map key.
            object ret = GetValue(fennedorMap);
            if (ret != null)
            {
                return ret;
            }

            object currentValue = null;

            foreach (FennedorMapPathItem item in fennedorMapPathList)
            {
                switch (item.FennedorMapPathType)
                {
                    case FennedorMapPathType.KEY:
                        {
                            // first class, find class type from known dll
                            if (currentValue == null)
                            {
                                // The first key is looked up as a class name in the given assembly
                                // through ReflectionUtil; $context, $session and $settings are
                                // tried only when no class matches.
                                Type type = ReflectionUtil.GetClassType(executingAssembly, item.Key);
                                if (type == null)
                                {
                                    // support special key $context, $session, $settings
                                    if (item.ContextKey)
                                    {
                                        currentValue = FennedorContext.CurrentContext;
                                    }
                                    if (item.SessionKey)
                                    {
                                        currentValue = FennedorContext.CurrentContext.Session;
                                    }
                                    if (item.SettingsKey)
                                    {
                                        currentValue = FennedorContext.CurrentContext.Settings;
                                    }

                                    // A special root that yields null, such as $session without an
                                    // HTTP context, ends the walk.
                                    if (currentValue != null)
                                    {
                                        continue;
                                    }
                                    return null;
                                }
                                // Context classes are not instantiated: their static
                                // CurrentContext property supplies the shared instance, and the
                                // Type passed to GetValue is ignored because the property is
                                // static.
                                if (typeof(FennedorContext).IsAssignableFrom(type))
                                {
                                    PropertyInfo currentContextProperty = type.GetProperty("CurrentContext");
                                    if (currentContextProperty != null)
                                    {
                                        currentValue = currentContextProperty.GetValue(type);
                                        continue;
                                    }
                                }
                                try
                                {
                                    // Any other class needs a public parameterless constructor;
                                    // errors from Activator are logged and end the walk with null.
                                    currentValue = Activator.CreateInstance(type);
                                }
                                catch (Exception e)
                                {
                                    Fennedor.Common.Logger.FennedorLogger.LogException(e);
                                    return null;
                                }
                                continue;
                            }
                            // second class, which is usually dynamic, so no dll is pre-assigened, (ex) httpContext. (contextKey)
                            {
                                // Later keys are tried first as a public method name, matched
                                // case-sensitively and invoked with no arguments, then as a public
                                // property; a null method result ends the walk.
                                MethodInfo method = currentValue.GetType().GetMethod(item.Key);
                                if (method != null)
                                {
                                    object methodResult = method.Invoke(currentValue, null);
                                    if (methodResult == null)
                                    {
                                        return null;
                                    }
                                    currentValue = methodResult;
                                    continue;
                                }
                                PropertyInfo property = currentValue.GetType().GetProperty(item.Key);
                                if (property == null)
                                {
                                    if (currentValue is FennedorMap)
                                    {
                                        object obj = ((FennedorMap)currentValue).GetValue(item.Key);
                                        // A map without the key falls back to the nested map
                                        // stored under SESSION_FORM_VALUES.
                                        if (obj == null && ((FennedorMap)currentValue).HasKey(FennedorConstants.SESSION_FORM_VALUES))
                                        {
                                            obj = ((FennedorMap)((FennedorMap)currentValue).GetValue(FennedorConstants.SESSION_FORM_VALUES)).GetValue(item.Key);
                                        }
                                        currentValue = obj;
                                        if (currentValue != null)
                                        {
                                            continue;
                                        }
                                        return null;
                                    }
                                    // Reference comparison: this branch applies only to the
                                    // session object of the current context; SessionId is matched
                                    // case-insensitively, and other keys go to the session map
                                    // with the same form-values fallback.
                                    if (currentValue == FennedorContext.CurrentContext.Session)
                                    {
                                        if (StringUtil.EqualsIgnoreCase(item.Key, "SessionId"))
                                        {
                                            currentValue = FennedorContext.CurrentContext.Session.SessionId;
                                            continue;
                                        }
                                        object obj = FennedorContext.CurrentContext.Session.SessionMap.GetValue(item.Key);
                                        if (obj == null && FennedorContext.CurrentContext.Session.SessionMap.HasKey(FennedorConstants.SESSION_FORM_VALUES))
                                        {
                                            obj = ((FennedorMap)FennedorContext.CurrentContext.Session.SessionMap.GetValue(FennedorConstants.SESSION_FORM_VALUES)).GetValue(item.Key);
                                        }
                                        currentValue = obj;
                                        if (currentValue != null)
                                        {
                                            continue;
                                        }
                                        return null;
                                    }
                                    // Settings are not searched beyond their public methods and
                                    // properties.
                                    if (currentValue is FennedorSettings)
                                    {
                                        return null;
                                    }
                                    if (currentValue == null)
                                    {
                                        return null;
                                    }
                                }
                                // Errors from reading the property, including a missing one, end
                                // the walk with null.
                                try
                                {
                                    currentValue = property.GetValue(currentValue, null);
                                }
                                catch (Exception)
                                {
                                    return null;
                                }
                                // This break leaves the switch, not the loop, so the next item is
                                // applied to the property value.
                                break;
                            }
                        }
                    default:
                        break;
                }
            }

            return currentValue;
        }
    }
}
