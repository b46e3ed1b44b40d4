/*
 * Builds a registry of FennedorWebBrowser prototypes keyed by each browser's key and hands out
 * clones of them. The constructor registers the standard browser first. It then scans loaded
 * assemblies for further FennedorWebBrowser subclasses and registers one instance of each.
 * CreateWebBrowser falls back to the standard browser when a key is unknown, while HasWebBrowser
 * reports only exact registrations.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using Fennedor.Common.Context;
using Fennedor.Common.Util;

namespace Fennedor.Common.Browser
{
    /// <summary>
    /// Fennedor Web Browser Factory
    /// </summary>
    public class FennedorWebBrowserFactory : FennedorFactory
    {
        public FennedorWebBrowserFactory()
            : base()
        {
            this.AddWebBrowser(FennedorStandardWebBrowser.BROWSER_KEY, new FennedorStandardWebBrowser());

            List<Assembly> assemblies = ReflectionUtil.GetExecutingAssemblies();
            
            foreach (Assembly assembly in assemblies)
            {
                // Only assemblies whose full name starts with "Fennedor" and contains "WebBrowser"
                // are scanned, ignoring case.
                if (StringUtil.StartsWithIgnoreCase(assembly.FullName, "Fennedor") && StringUtil.ContainsIgnoreCase(assembly.FullName,"WebBrowser"))
                {
                    // Holds the type names already created from this assembly. The derived-type
                    // list is fetched again for every type in the assembly, so without this check
                    // each subclass would be created and registered on every pass.
                    FennedorMap fennedorWebBrowserMap = new FennedorMap();
                    Type[] assemblyTypes = assembly.GetTypes();
                    foreach (Type assemblyType in assemblyTypes)
                    {
                        List<Type> extendedTypes = ReflectionUtil.GetAllDerivedTypes(assembly, typeof(FennedorWebBrowser));
                        foreach (Type extendedType in extendedTypes)
                        {
                            if (!fennedorWebBrowserMap.HasKey(extendedType.Name))
                            {
                                // Activator.CreateInstance needs a public parameterless
                                // constructor; a subclass without one makes it throw here, and the
                                // factory's construction fails.
                                FennedorWebBrowser fennedorWebBrowser = (FennedorWebBrowser)Activator.CreateInstance(extendedType);
                                // The instance is registered under its own Key, not under its type
                                // name.
                                this.AddWebBrowser(fennedorWebBrowser.Key, fennedorWebBrowser);
                                fennedorWebBrowserMap.SetValue(extendedType.Name, extendedType);
                            }
                        }
                    }
                }
            }
        }

        public virtual void AddWebBrowser(String key, FennedorWebBrowser fennedorWebBrowser)
        {
            factoryMap.SetValue(key, fennedorWebBrowser);
        }

        public virtual FennedorWebBrowser CreateWebBrowser(String key)
        {
            if (!factoryMap.HasKey(key))
            {
                key = FennedorStandardWebBrowser.BROWSER_KEY;
            }            
            if (!factoryMap.HasKey(key))
            {
                return null;
            }
            // An unknown key was already swapped for the standard key above; null comes back only
            // if that key is missing too. Otherwise Clone is called on the stored prototype each
            // time.
            return (FennedorWebBrowser) ((FennedorWebBrowser)factoryMap.GetValue(key)).Clone();
        }

        public virtual bool HasWebBrowser(String key)
        {
            if (factoryMap.HasKey(key))
            {
                return true;
            }
            return false;
        }        
    }
}
