/*
 * Keeps name/value pairs in a database table with Name and Value columns, mirrored in an in-memory
 * FennedorMap. The constructor loads every row once, and reads then come from the map. SetValue
 * and SetValues change the map and call Save, which writes the whole map back to the table and
 * deletes rows whose names are no longer in it. Exists queries the table directly, and Remove
 * deletes a single row without a full Save.
 */
using Fennedor.Common.Context;
using Fennedor.Common.Util;
using System.Collections.Generic;

namespace Fennedor.Common.Persistence
{
    public class FennedorDatabasePersistence : IPersistence
    {
        private FennedorDataBase fennedorDatabase;
        private string tableName;
        private FennedorMap fennedorMap;

        public FennedorDatabasePersistence(FennedorDataBase fennedorDatabase, string tableName)
        {
            // The map must exist before Load fills it.
            fennedorMap = new FennedorMap();
            this.fennedorDatabase = fennedorDatabase;
            this.tableName = tableName;
            this.Load();
        }


        /*interface iPersistence*/
        public string GetValue(string key)
        {
            // A missing key gives null rather than an empty string.
            return fennedorMap.GetStringValueOrDefault(key, null);
        }

        public string GetValueTrimmed(string key)
        {
            string value = fennedorMap.GetStringValueOrDefault(key, null);
            if (value == null)
            {
                return null;
            }
            return StringUtil.Trim(value);
        }

        public FennedorMap GetValues()
        {
            // This is the map itself, not a copy; changes made through it reach the table only at
            // the next SetValue or SetValues.
            return fennedorMap;
        }

        public FennedorMap GetValuesTrimmed()
        {
            FennedorMap resultMap = new FennedorMap();
            foreach (string key in fennedorMap.Keys)
            {
                string value = this.fennedorMap.GetStringValueOrDefault(key, null);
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
            fennedorMap.SetValue(key, value);
            Save();
        }

        public void SetValues(FennedorMap valuesMap)
        {
            fennedorMap.SetValues(valuesMap);
            Save();
        }

        private void Load()
        {
            /**Query all data from FennedorFile-Database*/
            string query = "SELECT * FROM " + tableName;


            /**Execute*/
            foreach (FennedorMap fennedorDbMap in fennedorDatabase.Execute(query))
            {
                // A row missing either column is loaded with an empty string for it.
                string key = fennedorDbMap.GetStringValueOrDefault("Name", "");
                string value = fennedorDbMap.GetStringValueOrDefault("Value", "");
                fennedorMap.SetValue(key, value);
            }

        }

        private void Save()
        {

            string[] keys = fennedorMap.GetKeyArray();

            //UPDATE/INSERT STDFILE PERSISTENCE
            string query = "SELECT * FROM " + tableName;

            // The rows are read before any writes, so the delete pass below checks only rows that
            // existed before this Save; rows just inserted are in the map anyway.
            List<FennedorMap> fennedorDbMapList = fennedorDatabase.Execute(query);

            foreach (string key in keys)
            {
                string value = fennedorMap.GetStringValueOrDefault(key, "");

                SQLFennedorMap simpleMap = new SQLFennedorMap(this.tableName);
                simpleMap.SetValue(key, value);

                // Each key costs one existence query and then one UPDATE or INSERT. A Save on a
                // map of n keys therefore runs 2n+1 statements, plus one DELETE for each row no
                // longer in the map.
                if (simpleMap.Exists(this.fennedorDatabase, new string[] { "Name" }, new object[] { key }))
                {
                    query = "UPDATE " + tableName +
                    " SET Value = " + SQLBuilder.GetValue(value) +
                    " WHERE Name = " + SQLBuilder.GetValue(key);

                    //UPDATE
                    fennedorDatabase.ExecuteNonQuery(query);
                    continue;
                }

                query = "INSERT INTO " + tableName +
                " (Name, Value) VALUES (" + SQLBuilder.GetValue(key) + ", " + SQLBuilder.GetValue(value) + ")";

                //INSERT
                fennedorDatabase.ExecuteNonQuery(query);


            }

            //DELETE NON_EXISTING ENTRIES STDFILE PERSISTENCE
            foreach (FennedorMap fennedorDbMap in fennedorDbMapList)
            {
                string dbKey = fennedorDbMap.GetStringValueOrDefault("Name", "");

                // Rows whose Name is no longer a key in the map are deleted here.
                if (!fennedorMap.HasKey(dbKey))
                {
                    query = "DELETE FROM " + tableName + " WHERE Name = " + SQLBuilder.GetValue(dbKey);

                    //DELETE
                    fennedorDatabase.ExecuteNonQuery(query);
                }

            }
        }
        /**End Save*/


        public bool Exists(string key)
        {
            string query = "SELECT COUNT(*) FROM " + this.tableName + 
                " WHERE Name = " + SQLBuilder.GetValue(key);

            // Counts rows in the table, not keys in the map, and parses the scalar's text as an
            // int.
            if (int.Parse(fennedorDatabase.ExecuteScalar(query).ToString()) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        public void Remove(string key)
        {
            // Only this one row is deleted; no other map changes are written.
            this.fennedorMap.Remove(key);

            string query = "DELETE FROM " + this.tableName +
                    " WHERE Name = " + SQLBuilder.GetValue(key);

            //DELETE
            this.fennedorDatabase.ExecuteNonQuery(query);
        }
    }
}
