/*
 * Keeps a registry of command prototypes by key and hands out copies of them. Init scans the
 * executing assembly for ICommandKey instances and registers those that also implement ICommand
 * under their own Key. CreateCommand then returns a Clone of the stored prototype, so callers
 * never share the registered instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Fennedor.Common.Util;
using Fennedor.Common.Logger;
using Fennedor.Common.Context;

namespace Fennedor.Common.Command
{
    /// <summary>
    /// The FennedorCommandFactory creates commands for a key, like Login or 404 not found
    /// </summary> 
    public class FennedorCommandFactory : FennedorFactory
    {
        public FennedorCommandFactory() : base()
        {
        }

        public virtual void Init()
        {
            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                List<ICommandKey> list = ReflectionUtil.CreateDerivedInstances<ICommandKey>(asm);
                if (list == null)
                {
                    return;
                }
                foreach (ICommandKey cik in list)
                {
                    if (cik is ICommand)
                    {
                        AddCommand(cik.Key, (ICommand)cik);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the scan here after it is logged; commands registered before
                // the failure stay in the registry.
                FennedorLogger.LogException(ex);
            }
        }

        public virtual void AddCommand(String key, ICommand command)
        {
            factoryMap.SetValue(key, command);
        }

        public virtual ICommand CreateCommand(String key)
        {
            if (!factoryMap.HasKey(key))
            {
                return null;
            }
            // Returns a copy, so setting Allowed on the result leaves the prototype unchanged; an
            // unknown key gives null instead of throwing.
            return ((ICommand)factoryMap.GetValue(key)).Clone();
        }

        public virtual bool HasCommand(String key)
        { 
            // This check ignores IsAbsolute, so a key whose command is not absolute, such as the
            // not-found command, still counts as present.
            return HasCommand(key, false);
        }

        /// <summary>
        /// With absolute set to true, the key must exist and its command must report IsAbsolute,
        /// which FennedorNotFoundCommand never does.
        /// </summary>
        public virtual bool HasCommand(String key, bool absolute)
        {
            if (factoryMap.HasKey(key))
            {
                if (!absolute)
                {
                    return true;
                }
                if (((ICommand)factoryMap.GetValue(key)).IsAbsolute())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
