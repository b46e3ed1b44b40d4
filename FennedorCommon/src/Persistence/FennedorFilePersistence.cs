/*
 * Exposes a FennedorFileMap, loaded from the given path, through the IPersistence methods. Reads
 * come from the in-memory map. SetValue, SetValues and Remove each call Save on the file map right
 * after the change, so every change writes the map out once. Exists checks only the map in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fennedor.Common.Logger;
using Fennedor.Common.Context;
using Fennedor.Common.Util;

namespace Fennedor.Common.Persistence
{
    /**
    * FennedorMap based on persistent File
    */
    public class FennedorFilePersistence : IPersistence
    {
            FennedorFileMap fennedorFileMap;

            public FennedorFilePersistence(string path)
            {

                fennedorFileMap = new FennedorFileMap(path);

            }

            /*interface iPersistence*/
            public string GetValue(string key)
            {
                // A missing key gives null.
                return fennedorFileMap.GetStringValueOrDefault(key, null);
            }

            public string GetValueTrimmed(string key)
            {
                string value = fennedorFileMap.GetStringValueOrDefault(key, null);
                if (value == null)
                {
                    return null;
                }
                return StringUtil.Trim(value);
            }

            public FennedorMap GetValues()
            {
                // Returns the file map itself, so changes made through it are written only at the
                // next call that saves.
                return fennedorFileMap;
            }

            public FennedorMap GetValuesTrimmed()
            {
                FennedorMap resultMap = new FennedorMap();
                foreach (string key in fennedorFileMap.Keys)
                {
                    string value = fennedorFileMap.GetStringValueOrDefault(key, null);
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
                this.fennedorFileMap.SetValue(key, value);
                this.fennedorFileMap.Save();
            }

            public void SetValues(FennedorMap fennedorValuesMap)
            {
                this.fennedorFileMap.SetValues(fennedorValuesMap);
                // Merged values are saved in a single write, not one write per key.
                fennedorFileMap.Save();
            }

            public void Remove(string key)
            {
                this.fennedorFileMap.Remove(key);
                this.fennedorFileMap.Save();
            }

            public bool Exists(string key)
            {
                return this.fennedorFileMap.HasKey(key);
            }

        }
    }
