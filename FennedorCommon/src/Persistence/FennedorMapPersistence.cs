/*
 * Offers the same IPersistence methods as the file and database versions, but only over a
 * FennedorMap held in memory. Nothing is loaded or saved, so each instance starts empty and its
 * values last only as long as the object does.
 */
using System;
using System.Collections.Generic;
using Fennedor.Common.Util;
using Fennedor.Common.Logger;
using Fennedor.Common.Context;

namespace Fennedor.Common.Persistence
{
    /**
     * Persistence based on an in-memory FennedorMap
     */
    public class FennedorMapPersistence : IPersistence
    {
        FennedorMap fennedorMap;

        public FennedorMapPersistence()
        {
            fennedorMap = new FennedorMap();

        }

        /*interface iPersistence*/
        public string GetValue(string key)
        {
            return fennedorMap.GetStringValueOrDefault(key, null);
        }

        public string GetValueTrimmed(string key)
        {
            // A missing key returns null before trimming is tried.
            string value = fennedorMap.GetStringValueOrDefault(key, null);
            if (value == null)
            {
                return null;
            }
            return StringUtil.Trim(value);
        }

        public FennedorMap GetValues()
        {
            // Returns the stored map itself; changes made through it take effect at once, since
            // there is no separate store to update.
            return fennedorMap;
        }

        public FennedorMap GetValuesTrimmed()
        {
            FennedorMap resultMap = new FennedorMap();
            foreach (string key in fennedorMap.Keys)
            {
                string value = fennedorMap.GetStringValueOrDefault(key, null);
                if (value == null)
                {
                    // A null value is kept as null rather than trimmed.
                    resultMap.SetValue(key, value);
                }
                else
                {
                    resultMap.SetValue(key, StringUtil.Trim(value));
                }
            }
            return resultMap;
        }

        public void SetValue(string key, string value)
        {
            this.fennedorMap.SetValue(key, value);
        }

        public void SetValues(FennedorMap fennedorValuesMap)
        {
            this.fennedorMap.SetValues(fennedorValuesMap);
        }

        public void Remove(string key)
        {
            this.fennedorMap.Remove(key);
        }

        public bool Exists(string key)
        {
            return this.fennedorMap.HasKey(key);
        }


    }
}
