/*
 * Finds the INI file next to the executable or up to two folders above it, parses it once, and
 * turns each section into a FennedorMap stored in one config map under a derived key. The log
 * section gets typed values and a created log folder. Any section whose name contains "Database"
 * becomes a fixed set of connection settings stored under "<name>_Database", and every other
 * section is copied as strings under its own name. Callers read the results through the indexer or
 * GetConfigMap, and isLoaded makes later LoadConfig calls return at once.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Fennedor.Common.Logger;
using Fennedor.Common.Runner;
using Fennedor.Common.Util;

namespace Fennedor.Common.Context
{
    /// <summary>
    /// Loads the INI file once and splits its sections into a log section, database sections and
    /// plain key/value sections, all kept in one FennedorMap.
    /// </summary>
    public class FennedorConfig
    {
        //
        // connect to backend or not
        //
        private bool connectToBackend; 
        
        //
        // .ini file loaded or not
        //
        private bool isLoaded;            

        //
        // user ini file
        //
        private string iniFile;

        //
        // user ini file parser
        //
        private IniFileParser iniFileParser;
        
        //
        // standard application config (in ini file)
        //
        private FennedorMap fennedorConfigMap;
        
        //
        // database key config (for searching)
        // DatabaseName->DatabaseConfig (in ini file)
        //
        private FennedorMap databaseConfigKeyMap;
        
        /// <summary>
        /// Starts with connectToBackend true and empty maps; the maps are filled only by
        /// LoadConfig. In this class, only ToString reads connectToBackend.
        /// </summary>
        public FennedorConfig()
        {
            connectToBackend = true;
        
            isLoaded = false;
            
            iniFile = null;
            iniFileParser = null;

            fennedorConfigMap = new FennedorMap();

            databaseConfigKeyMap = new FennedorMap();
        }


        //
        // connectToBackend getter/setter
        //
        public bool ConnectToBackend
        {
            get{ return connectToBackend; }
            set{ connectToBackend = value; }
        }
           
        //
        // get the ini file
        //
        public string GetIniFile()
        {
            return iniFile;
        }

        /// <summary>
        /// Uses the path that ExistsIniFile or LoadConfig last stored, so one of them must run
        /// first. A null fileName returns just the folder; a name such as "users.ini" returns that
        /// folder combined with the name.
        /// </summary>
        public string GetIniPath(string fileName)
        {
            string iniPath = Path.GetDirectoryName(iniFile);
            
            if (fileName == null)
            {
                return iniPath;
            }
            return Path.Combine(iniPath, fileName);
        }

        //
        // standard config getter
        //        
        public FennedorMap this[string key]
        {
            // Same lookup as GetConfigMap. For a database section, pass the stored key, for
            // example "Main_Database", not the section name.
            get{
                return GetConfigMap(key);
            }
        } 
        
        public FennedorMap ConfigMap
        {
            get{
                return fennedorConfigMap;
            }
        }

       
        //
        // Get config map
        //
        public FennedorMap GetConfigMap(string key)
        {
            // Every value this class stores in the map is a FennedorMap, so the cast holds for
            // keys created by LoadConfig.
            return (FennedorMap)fennedorConfigMap[key];
        }
        
        //
        // Get DatabaseConfigKeys
        //
        public string[] GetDatabaseConfigKeys()
        {
            // Returns the short keys, for example "Main" for a section named "MainDatabase"; add
            // "_Database" to reach that section's map.
            return databaseConfigKeyMap.GetKeyArray();
         }

        //
        // ExistsIniFile
        //
         public bool ExistsIniFile(string iniFileName)
        {

            // The file is searched in the executable's folder, then its parent, then its
            // grandparent, and the first match wins. The search stops at the drive root.
            DirectoryInfo dir = (new DirectoryInfo(Application.ExecutablePath)).Parent;
            
            
            // iniFile is overwritten on each attempt, so after a false return it holds the last
            // path tried, not null.
            this.iniFile = Path.Combine(dir.FullName, iniFileName);
            
            if (!File.Exists(this.iniFile) && dir.Parent != null)
            {
                this.iniFile = Path.Combine(dir.Parent.FullName, iniFileName);
            }

            if (!File.Exists(this.iniFile) && dir.Parent != null && dir.Parent.Parent != null)
            {
                this.iniFile = Path.Combine(dir.Parent.Parent.FullName, iniFileName);
            }

            
            if (!File.Exists(this.iniFile))
            {
                return false;
            }
            
            
            return true;
            
        }

        //
        // load config
        //
        public void LoadConfig(string rootPath, string iniFileName)
        {
            // isLoaded is set only at the end, so if the file is missing or a section throws, a
            // later call runs the whole load again.
            if(isLoaded)
            {
                return;
            }
            
            // Same three-folder search as ExistsIniFile; it does not depend on an earlier
            // ExistsIniFile call.
            DirectoryInfo dir = (new DirectoryInfo(Application.ExecutablePath)).Parent;
            
            
            this.iniFile = Path.Combine(dir.FullName, iniFileName);
            
            if (!File.Exists(this.iniFile) && dir.Parent != null)
            {
                this.iniFile = Path.Combine(dir.Parent.FullName, iniFileName);
            }

            if (!File.Exists(this.iniFile) && dir.Parent != null && dir.Parent.Parent != null)
            {
                this.iniFile = Path.Combine(dir.Parent.Parent.FullName, iniFileName);
            }

            
            if (!File.Exists(iniFile))
            {
                throw new Exception("INI File " + iniFile + " not found");
            }
            
            iniFileParser = new IniFileParser(iniFile);
            

            string[] sectionNames = iniFileParser.GetSectionNames();
            
            foreach(string section in sectionNames)
            {
                // The log section is checked first, so it is never treated as a database section
                // even if its name contains "Database".
                if (FennedorIniConstants.Fennedor_INIFILE_SECTION_LOG.Equals(section))
                {
                    //log
                    LoadLogConfig(section, rootPath);
                }
                else if(section.IndexOf("Database") >= 0)
                {
                    //database
                    string shortSectionKey = section.Replace("Database", "");
                    // The match is case-sensitive and can be anywhere in the name, and Replace
                    // removes every occurrence before the trim. "MainDatabase" gives "Main",
                    // "Database Backup" gives "Backup", and a section named just "Database" gives
                    // an empty key stored as "_Database".
                    shortSectionKey = shortSectionKey.Trim();

                    LoadDatabaseConfig(section, shortSectionKey);
                    
                }
                else
                {
                    // Every other section, for example [App], is stored under its own name with
                    // string values.
                    LoadNeutralConfig(section);
                    Console.WriteLine(String.Join(",", sectionNames));
                }
            }
            
            isLoaded = true;
        }
        
       
        /// <summary>
        /// Output starts with connectToBackend=true or false, then lists the whole config map at
        /// indent level 0 via ToStringLines.
        /// </summary>
        public override string ToString()
        {
            String str = "";            
            str += "connectToBackend=";
            if (ConnectToBackend)
            {
                str += "true";
            }
            else
            {
                str += "false";
            }

            
            str += "\n" + "FennedorConfigMap:" + "\n" + fennedorConfigMap.ToStringLines(0);

            return str;
        }
        
        
        
        
        /// <summary>
        /// Always stores the same nine keys, with missing entries as empty strings
        /// (CommandTimeoutSeconds as "30"), so both Init methods can read them without checking
        /// whether they exist.
        /// </summary>
        private void LoadDatabaseConfig(string section, string shortSectionKey)
        {
            FennedorMap databaseConfigMap = new FennedorMap();
            
            string databaseDriver = iniFileParser.GetValue(section, "Driver", "");
            databaseConfigMap.SetValue("Driver",  databaseDriver);

            string databaseHost = iniFileParser.GetValue(section, "Host", "");            
            databaseConfigMap.SetValue("Host", databaseHost);

            string databasePort = iniFileParser.GetValue(section, "Port", "");
            databaseConfigMap.SetValue("Port",  databasePort);
            
            string databaseUseDatabase = iniFileParser.GetValue(section, "UseDatabase", "");
            databaseConfigMap.SetValue("UseDatabase", databaseUseDatabase);
           
            string databaseUser = iniFileParser.GetValue(section, "User", "");
            databaseConfigMap.SetValue("User", databaseUser);

            // Every value is stored as a string, with a timeout default of "30". FennedorDataBase later
            // converts them with the Get...OrDefault helpers.
            string databaseCommandTimeout = iniFileParser.GetValue(section, "CommandTimeoutSeconds", "30");
            databaseConfigMap.SetValue("CommandTimeoutSeconds", databaseCommandTimeout);
            
            string master = iniFileParser.GetValue(section, "Master", "");            
            databaseConfigMap.SetValue("Master", master);

            string databasePassword = iniFileParser.GetValue(section, "Password", "");
            try
            {
                // If Crypto.Decrypt throws, the empty catch keeps the value exactly as read from
                // the file.
                databasePassword = Crypto.Decrypt(databasePassword, true);
            }
            catch (Exception)
            {
            }
            databaseConfigMap.SetValue("Password", databasePassword);
            
            string databaseConnectionString = iniFileParser.GetValue(section, "ConnectionString", "");
            databaseConfigMap.SetValue("ConnectionString", databaseConnectionString);
            
            string databaseConfigKey = shortSectionKey + "_Database";
            
            // The short key is stored as both key and value only so that GetDatabaseConfigKeys can
            // list it; the settings themselves go into the main map under "<short>_Database".
            databaseConfigKeyMap.SetValue(shortSectionKey, shortSectionKey);
            
            fennedorConfigMap.SetValue(databaseConfigKey,  databaseConfigMap);
            
        }
        
        /// <summary>
        /// Copies every key of the section into a new map, casting each value to string.
        /// </summary>
        private void LoadNeutralConfig(string section)
        {
            FennedorMap map = new FennedorMap();
            
            FennedorMap sectionMap = iniFileParser.GetSection(section);
            foreach (string key in sectionMap.GetKeyArray())
            {	                
                string value = (string)sectionMap[key];
                
                map.SetValue(key, value);
            }
            
            fennedorConfigMap.SetValue(section, map);
            
        }

        /// <summary>
        /// LogLevel is read as an int and cast to the LogLevel enum, and MaxLogFileSize is read as
        /// an int, each falling back to the FennedorIniConstants defaults; LogPath defaults to
        /// "Log".
        /// </summary>
        private void LoadLogConfig(string section, string rootPath)
        {
            FennedorMap map = new FennedorMap();

            string logPath = iniFileParser.GetValue(section, "LogPath", "Log");
            map.SetValue("LogPath", logPath);
            
            LogLevel logLevel = (LogLevel)iniFileParser.GetValueInt(section, "LogLevel", (int)FennedorIniConstants.COMMON_LOG_LEVEL);
            map.SetValue("LogLevel", logLevel);

            int maxLogFileSize = iniFileParser.GetValueInt(section,  "MaxLogFileSize", FennedorIniConstants.LOGFILE_MAXSIZE_KB);
            map.SetValue("MaxLogFileSize", maxLogFileSize);
   
            // The real folder is the user path, then the current runner's name, then LogPath, such
            // as "<user path>/App/Log". A rooted LogPath replaces the first two parts, as
            // Path.Combine does. GetCurrentRunner must already return a runner at this point.
            String realLogPath = Path.Combine(PathUtil.GetUserPath(), FennedorRunner.GetCurrentRunner().Name, logPath);
            
            if(!Directory.Exists(realLogPath))
            {
                Directory.CreateDirectory(realLogPath);
            }

            map.SetValue("LogPath", logPath);
            map.SetValue("RealLogPath",  realLogPath);            

            FennedorMap sectionMap = iniFileParser.GetSection(section);
            foreach (string key in sectionMap.GetKeyArray())
            {

                // Typed entries set above win over the raw strings in the section, so LogLevel
                // stays an enum and MaxLogFileSize an int, while all other keys are copied as
                // strings.
                if (!map.HasKey(key))
                {
                    string value = (string)sectionMap[key];
                                        
                    map.SetValue(key, value);
                }
            }
            
            fennedorConfigMap.SetValue(section, map);
        }

        
        
    }
}
