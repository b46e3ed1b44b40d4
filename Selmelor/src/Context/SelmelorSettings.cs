/*
 * Reads and writes application settings through a file-backed persistence keyed by the
 * SettingsKeyEnum names. There are two gateway slots, and the Selected* properties pick slot 1 or
 * 2 by reading GatewaySelected on every access. Gateway getters fall back from the stored value to
 * the JSON config of SelmelorContext and then to a built-in default, and most of them write that
 * fallback back so later reads find it. Passwords pass through Crypt when written and read.
 * Standard messages come from keys of the form StandardMessage_n and are renumbered from 1.
 */
using Fennedor.Common;
using Fennedor.Common.Context;
using Fennedor.Common.Crypt;
using Fennedor.Common.Logger;
using Fennedor.Common.Persistence;
using Fennedor.Common.Util;
using Fennedor.Message.UCP;
using System;
using System.Collections.Generic;

namespace Selmelor.Context
{
    /// <summary>
    /// Settings store for the login, two gateway configurations and the standard messages. Values
    /// live in the file-backed persistence, except the session password and auth status, which are
    /// held in fennedorMap.
    /// </summary>
    public class SelmelorSettings : FennedorSettings
    {
        /// <summary>
        /// Created empty by each instance, so a session password or auth status is not carried over
        /// to a new SelmelorSettings.
        /// </summary>
        private FennedorMap fennedorMap;
        /// <summary>
        /// Member names double as persistence keys through ToString(), so renaming a member changes
        /// which stored entry it reads and writes. Some getters use the literal names, for example
        /// "GatewaySelected", "GatewaySTyp" and "GatewayAuth2", and these must stay in step with
        /// the enum.
        /// </summary>
        public enum SettingsKeyEnum
        {
          UNDEFINED,
          UserName,
          Password,
          SavePassword,
          GatewaySelected,
          GatewayHost,
          GatewayPort,
          GatewayUseSsl,
          GatewayUserName,
          GatewayPassword,
          GatewayAuth,
          GatewaySTyp,
          GatewayHost2,
          GatewayPort2,
          GatewayUseSsl2,
          GatewayUserName2,
          GatewayPassword2,
          GatewayAuth2,
          GatewaySTyp2,
          ReceiverNumber,
          LEGI,
          STyp,
          AuthStatus,
          Message,
          MessageHistory,
          Contacts
        };

        /// <summary>
        /// The path goes straight to FennedorFilePersistence; every property below reads and writes
        /// through the base class's persistence member.
        /// </summary>
        public SelmelorSettings(string path)
        {
            fennedorMap = new FennedorMap();
            this.Persistence = new FennedorFilePersistence(path);
        }

        /// <summary>
        /// Only the listed keys go through their properties and so get config fallbacks, defaults
        /// and, for Password, the session map and decryption. Any other key, such as
        /// GatewayPassword or GatewaySelected, returns the raw stored string: GatewayPassword comes
        /// back as the Crypt.Encrypt output, and GatewaySelected gets no "1" default.
        /// </summary>
        public string GetSettingsValue(SettingsKeyEnum key)
        {
            switch (key)
            {
                case SettingsKeyEnum.GatewayHost:
                    return GatewayHost;
                case SettingsKeyEnum.GatewayPort:
                    return GatewayPort;
                case SettingsKeyEnum.GatewayUseSsl:
                    return GatewayUseSsl;
                case SettingsKeyEnum.ReceiverNumber:
                    return ReceiverNumber;
                case SettingsKeyEnum.LEGI:
                    return LEGI;
                case SettingsKeyEnum.UserName:
                    return UserName;
                case SettingsKeyEnum.Password:
                    return Password;
                default:
                    return this.persistence.GetValue(key.ToString());
            }
        }

        /// <summary>
        /// The getter gives "1" when the entry is missing.
        /// </summary>
        public string GatewaySelected
        {
            get
            {
                string theValue = this.persistence.GetValueTrimmed("GatewaySelected");
                if (theValue == null)
                {
                    return "1";
                }
                return theValue;
            }
            // Only the exact string "2" selects gateway 2; anything else, including null, "02" or
            // " 2", is stored as "1".
            set
            {
                if (value == "2")
                {
                    this.persistence.SetValue("GatewaySelected", "2");
                }
                else
                {
                    this.persistence.SetValue("GatewaySelected", "1");
                }
            }
        }

        /// <summary>
        /// GatewaySelected is read again on each get and set, so changing the selection between a
        /// read and a write sends them to different slots. The setters write the slot's persistence
        /// key directly, which is the same key the GatewayHost and GatewayHost2 setters use.
        /// </summary>
        public string SelectedGatewayHost
        {
            get
            {
                if (GatewaySelected == "2")
                {
                    return GatewayHost2;
                }
                return GatewayHost;
            }
            set
            {
                if (GatewaySelected == "2")
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayHost2.ToString(), value);
                }
                else
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayHost.ToString(), value);
                }
            }
        }

        public string SelectedGatewayPort
        {
            get
            {
                if (GatewaySelected == "2")
                {
                    return GatewayPort2;
                }
                return GatewayPort;
            }
            set
            {
                if (GatewaySelected == "2")
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayPort2.ToString(), value);
                }
                else
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayPort.ToString(), value);
                }
            }
        }

        public string SelectedGatewayUseSsl
        {
            get
            {
                if (GatewaySelected == "2")
                {
                    return GatewayUseSsl2;
                }
                return GatewayUseSsl;
            }
            set
            {
                if (GatewaySelected == "2")
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayUseSsl2.ToString(), value);
                }
                else
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayUseSsl.ToString(), value);
                }
            }
        }
        
        public string SelectedGatewayUserName
        {
            get
            {
                if (GatewaySelected == "2")
                {
                    return GatewayUserName2;
                }
                return GatewayUserName;
            }
            set
            {
                if (GatewaySelected == "2")
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayUserName2.ToString(), value);
                }
                else
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayUserName.ToString(), value);
                }
            }
        }
        
        public string SelectedGatewayPassword
        {
            get
            {
                if (GatewaySelected == "2")
                {
                    return GatewayPassword2;
                }
                return GatewayPassword;
            }
            set
            {
                if (GatewaySelected == "2")
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayPassword2.ToString(), value);
                }
                else
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayPassword.ToString(), value);
                }
            }
        }
        
        /// <summary>
        /// An entry missing from the chosen slot reads as FennedorUCP.STYP_ALPHANUMERIC.
        /// </summary>
        public string SelectedSTyp
        {
            get
            {
                if (GatewaySelected == "2")
                {
                    return GatewaySTyp2;
                }
                return GatewaySTyp;
            }
            set
            {
                // Only "2" or "3" is accepted; anything else is logged and thrown before either
                // slot is written.
                if (value != "2" &&
                    value != "3")
                {
                    FennedorLogger.LogError("SelmelorSettings.SelectedSTyp, Invalid STyp " + value + " (only 2 or 3 supported)");
                    throw new Exception("Invalid STyp " + value + " (only 2 or 3 supported)");
                }

                if (GatewaySelected == "2")
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewaySTyp2.ToString(), value);
                }
                else
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewaySTyp.ToString(), value);
                }
            }
        }
        
        public string SelectedAuth
        {
            get
            {
                if (GatewaySelected == "2")
                {
                    return GatewayAuth2;
                }
                return GatewayAuth;
            }
            set
            {
                // Accepts only "0" or "1", the value IsSelectedAuth later tests for.
                if (value != "0" &&
                    value != "1")
                {
                    FennedorLogger.LogError("SelmelorSettings.SelectedAuth, Invalid Auth " + value + " (only 0 or 1 supported)");
                    throw new Exception("Invalid Auth " + value + " (only 0 or 1 supported)");
                }

                if (GatewaySelected == "2")
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayAuth2.ToString(), value);
                }
                else
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayAuth.ToString(), value);
                }
            }
        }
        /// <summary>
        /// True only for the exact string "1", so whether an unset slot counts depends on the
        /// FennedorUCP defaults returned by GatewayAuth and GatewayAuth2.
        /// </summary>
        public bool IsSelectedAuth
        {
            get
            {
                return SelectedAuth == "1";
            }
        }

        /// <summary>
        /// Three-step lookup: a non-empty stored value, then "defaultGatewayHost" from the JSON
        /// config, then the built-in host. The last two are written back through the setter, so
        /// after the first read the stored value wins and a later change to the config is no longer
        /// seen. An empty stored string counts as missing.
        /// </summary>
        public string GatewayHost
        {
            get
            {
                string theGatewayHost = this.persistence.GetValue(SettingsKeyEnum.GatewayHost.ToString());
                if (!StringUtil.IsEmptyOrNull(theGatewayHost))
                {
                    return theGatewayHost;
                }
                theGatewayHost = SelmelorContext.CurrentContext.JSONConfigMap.GetStringValueOrDefault("defaultGatewayHost", null);
                if (!StringUtil.IsEmptyOrNull(theGatewayHost))
                {
                    GatewayHost = theGatewayHost;
                    return theGatewayHost;
                }
                GatewayHost = "prod.pager-gateway.example";
                return "prod.pager-gateway.example";
            }
            set
            {
                this.persistence.SetValue(SettingsKeyEnum.GatewayHost.ToString(), value);
            }
        }

        /// <summary>
        /// Same lookup as GatewayHost, using "defaultGatewayPort" and a built-in "1234". The value
        /// stays a string and is parsed only in GetSelectedIntPort.
        /// </summary>
        public string GatewayPort
        {
            get
            {
                string theGatewayPort = this.persistence.GetValue(SettingsKeyEnum.GatewayPort.ToString());
                if (!StringUtil.IsEmptyOrNull(theGatewayPort))
                {
                    return theGatewayPort;
                }
                theGatewayPort = SelmelorContext.CurrentContext.JSONConfigMap.GetStringValueOrDefault("defaultGatewayPort", null);
                if (!StringUtil.IsEmptyOrNull(theGatewayPort))
                {
                    GatewayPort = theGatewayPort;
                    return theGatewayPort;
                }
                GatewayPort = "1234";
                return "1234";
            }
            set
            {
                this.persistence.SetValue(SettingsKeyEnum.GatewayPort.ToString(), value);
            }
        }

        public string GatewayUseSsl
        {
            get
            {
                string theGatewayUseSsl = this.persistence.GetValue(SettingsKeyEnum.GatewayUseSsl.ToString());
                if (!StringUtil.IsEmptyOrNull(theGatewayUseSsl))
                {
                    return theGatewayUseSsl;
                }
                theGatewayUseSsl = SelmelorContext.CurrentContext.JSONConfigMap.GetStringValueOrDefault("defaultGatewayUseSsl", null);
                if (!StringUtil.IsEmptyOrNull(theGatewayUseSsl))
                {
                    GatewayUseSsl = theGatewayUseSsl;
                    return theGatewayUseSsl;
                }
                // This last fallback is not persisted. It gives "true" when GetSelectedIntPort
                // returns 443: a selected port of "443" gives "true" and "1234" gives "false".
                // That call can itself store "1234" when the stored port is not a number.
                if (GetSelectedIntPort() == 443)
                {
                    return "true";
                }
                return "false";
            }
            set
            {
                this.persistence.SetValue(SettingsKeyEnum.GatewayUseSsl.ToString(), value);
            }
        }

        /// <summary>
        /// Parses the selected gateway's port. On a value that is not a number it logs, writes
        /// "1234" as the selected gateway's port and returns 1234.
        /// </summary>
        public int GetSelectedIntPort()
        {
            string thePortAsStr = SelectedGatewayPort;

            // Any parse failure is caught, including an empty string and overflow. For example,
            // with gateway 2 selected and GatewayPort2 unset, the getter returns "", so "1234" is
            // stored into GatewayPort2.
            try
            {
                return Int32.Parse(thePortAsStr);
            }
            catch(Exception e)
            {
                FennedorLogger.LogException(e);
                SelectedGatewayPort = "1234";
            }
            return 1234;
        }

        /// <summary>
        /// Boolean.Parse accepts only "true" or "false", in any case and with surrounding white
        /// space. Values like "1" or "yes" are logged and replaced by the port test, which is true
        /// only for port 443.
        /// </summary>
        public bool GetSelectedUseSsl()
        {
            string theUseSslAsStr = SelectedGatewayUseSsl;

            try
            {
                return Boolean.Parse(theUseSslAsStr);
            }
            catch(Exception e)
            {
                FennedorLogger.LogException(e);
                if (GetSelectedIntPort() == 443)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike host and port, the config key has no "default" prefix. The final fallback stores
        /// "", which still counts as missing, so each later read checks the config again until a
        /// non-empty value turns up.
        /// </summary>
        public string GatewayUserName
        {
            get
            {
                string theGatewayUserName = this.persistence.GetValue(SettingsKeyEnum.GatewayUserName.ToString());
                if (!StringUtil.IsEmptyOrNull(theGatewayUserName))
                {
                    return theGatewayUserName;
                }
                theGatewayUserName = SelmelorContext.CurrentContext.JSONConfigMap.GetStringValueOrDefault("GatewayUserName", null);
                if (!StringUtil.IsEmptyOrNull(theGatewayUserName))
                {
                    GatewayUserName = theGatewayUserName;
                    return theGatewayUserName;
                }
                GatewayUserName = "";
                return "";
            }
            set
            {
                this.persistence.SetValue(SettingsKeyEnum.GatewayUserName.ToString(), value);
            }
        }

        /// <summary>
        /// Stored values are decrypted, and if Crypt.Decrypt returns null the stored text is
        /// returned unchanged. A config value is saved through the setter, so it is stored
        /// encrypted but returned in plain form on this read.
        /// </summary>
        public string GatewayPassword
        {
            get
            {
                string theGatewayPassword = this.persistence.GetValue(SettingsKeyEnum.GatewayPassword.ToString());
                if (!StringUtil.IsEmptyOrNull(theGatewayPassword))
                {
                    string resultPassword = Crypt.Decrypt(theGatewayPassword);
                    if (resultPassword == null)
                    {
                        return theGatewayPassword;
                    }
                    return resultPassword;
                }
                theGatewayPassword = SelmelorContext.CurrentContext.JSONConfigMap.GetStringValueOrDefault("GatewayPassword", null);
                if (!StringUtil.IsEmptyOrNull(theGatewayPassword))
                {
                    GatewayPassword = theGatewayPassword;
                    return theGatewayPassword;
                }
                GatewayPassword = "";
                return "";
            }
            // Null or empty is stored as is so the getter still sees it as missing; any other
            // value is kept only as the Crypt.Encrypt output.
            set
            {
                if (StringUtil.IsEmptyOrNull(value))
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayPassword.ToString(), value);
                }
                else
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayPassword.ToString(), Crypt.Encrypt(value));
                }
            }
        }
        
        /// <summary>
        /// No setter: writes go through SelectedSTyp. A missing entry gives
        /// FennedorUCP.STYP_ALPHANUMERIC and nothing is persisted.
        /// </summary>
        public string GatewaySTyp
        {
            get
            {
                string theGatewaySTyp = this.persistence.GetValueTrimmed("GatewaySTyp");
                if (theGatewaySTyp == null)
                {
                    return FennedorUCP.STYP_ALPHANUMERIC;
                }
                return theGatewaySTyp;
            }
        }

        /// <summary>
        /// Gateway 1 defaults to FennedorUCP.Auth, whereas gateway 2 defaults to FennedorUCP.NoAuth.
        /// </summary>
        public string GatewayAuth
        {
            get
            {
                string theGatewayAuth = this.persistence.GetValueTrimmed("GatewayAuth");
                if (theGatewayAuth == null)
                {
                    return FennedorUCP.Auth;
                }
                return theGatewayAuth;
            }
        }

        /// <summary>
        /// Gateway 2 settings use the same lookup, with config keys named after the property and an
        /// empty default, so gateway 2 has no host until one is stored or configured.
        /// </summary>
        public string GatewayHost2
        {
            get
            {
                string theGatewayHost2 = this.persistence.GetValue(SettingsKeyEnum.GatewayHost2.ToString());

                if (!StringUtil.IsEmptyOrNull(theGatewayHost2))
                {
                    return theGatewayHost2;
                }
                theGatewayHost2 = SelmelorContext.CurrentContext.JSONConfigMap.GetStringValueOrDefault("GatewayHost2", null);
                if (!StringUtil.IsEmptyOrNull(theGatewayHost2))
                {
                    GatewayHost2 = theGatewayHost2;
                    return theGatewayHost2;
                }
                GatewayHost2 = "";
                return "";
            }
            set
            {
                this.persistence.SetValue(SettingsKeyEnum.GatewayHost2.ToString(), value);
            }
        }

        public string GatewayPort2
        {
            get
            {
                string theGatewayPort2 = this.persistence.GetValue(SettingsKeyEnum.GatewayPort2.ToString());
                if (!StringUtil.IsEmptyOrNull(theGatewayPort2))
                {
                    return theGatewayPort2;
                }
                theGatewayPort2 = SelmelorContext.CurrentContext.JSONConfigMap.GetStringValueOrDefault("GatewayPort2", null);
                if (!StringUtil.IsEmptyOrNull(theGatewayPort2))
                {
                    GatewayPort2 = theGatewayPort2;
                    return theGatewayPort2;
                }
                GatewayPort2 = "";
                return "";
            }
            set
            {
                this.persistence.SetValue(SettingsKeyEnum.GatewayPort2.ToString(), value);
            }
        }

        /// <summary>
        /// The last fallback, not persisted, is the same port-443 test on GetSelectedIntPort that
        /// GatewayUseSsl uses.
        /// </summary>
        public string GatewayUseSsl2
        {
            get
            {
                string theGatewayUseSsl2 = this.persistence.GetValue(SettingsKeyEnum.GatewayUseSsl2.ToString());
                if (!StringUtil.IsEmptyOrNull(theGatewayUseSsl2))
                {
                    return theGatewayUseSsl2;
                }
                theGatewayUseSsl2 = SelmelorContext.CurrentContext.JSONConfigMap.GetStringValueOrDefault("GatewayUseSsl2", null);
                if (!StringUtil.IsEmptyOrNull(theGatewayUseSsl2))
                {
                    GatewayUseSsl2 = theGatewayUseSsl2;
                    return theGatewayUseSsl2;
                }
                if (GetSelectedIntPort() == 443)
                {
                    return "true";
                }
                return "false";
            }
            set
            {
                this.persistence.SetValue(SettingsKeyEnum.GatewayUseSsl2.ToString(), value);
            }
        }
        
        public string GatewayUserName2
        {
            get
            {
                string theGatewayUserName2 = this.persistence.GetValue(SettingsKeyEnum.GatewayUserName2.ToString());
                if (!StringUtil.IsEmptyOrNull(theGatewayUserName2))
                {
                    return theGatewayUserName2;
                }
                theGatewayUserName2 = SelmelorContext.CurrentContext.JSONConfigMap.GetStringValueOrDefault("GatewayUserName2", null);
                if (!StringUtil.IsEmptyOrNull(theGatewayUserName2))
                {
                    GatewayUserName2 = theGatewayUserName2;
                    return theGatewayUserName2;
                }
                GatewayUserName2 = "";
                return "";
            }
            set
            {
                this.persistence.SetValue(SettingsKeyEnum.GatewayUserName2.ToString(), value);
            }
        }

        /// <summary>
        /// Same decrypt-with-fallback on read and encrypt-on-write as GatewayPassword, with config
        /// key "GatewayPassword2".
        /// </summary>
        public string GatewayPassword2
        {
            get
            {
                string theGatewayPassword2 = this.persistence.GetValue(SettingsKeyEnum.GatewayPassword2.ToString());
                if (!StringUtil.IsEmptyOrNull(theGatewayPassword2))
                {
                    string resultPassword = Crypt.Decrypt(theGatewayPassword2);
                    if (resultPassword == null)
                    {
                        return theGatewayPassword2;
                    }
                    return resultPassword;
                }
                theGatewayPassword2 = SelmelorContext.CurrentContext.JSONConfigMap.GetStringValueOrDefault("GatewayPassword2", null);
                if (!StringUtil.IsEmptyOrNull(theGatewayPassword2))
                {
                    GatewayPassword2 = theGatewayPassword2;
                    return theGatewayPassword2;
                }
                GatewayPassword2 = "";
                return "";
            }
            set
            {
                if (StringUtil.IsEmptyOrNull(value))
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayPassword2.ToString(), value);
                }
                else
                {
                    this.persistence.SetValue(SettingsKeyEnum.GatewayPassword2.ToString(), Crypt.Encrypt(value));
                }
            }
        }
        
        /// <summary>
        /// Read with the literal key "GatewaySTyp2", the name SelectedSTyp writes under; a missing
        /// entry is not persisted.
        /// </summary>
        public string GatewaySTyp2
        {
            get
            {
                string theGatewaySTyp2 = this.persistence.GetValueTrimmed("GatewaySTyp2");
                if (theGatewaySTyp2 == null)
                {
                    return FennedorUCP.STYP_ALPHANUMERIC;
                }
                return theGatewaySTyp2;
            }
        }

        /// <summary>
        /// Read with the literal key "GatewayAuth2"; a missing entry gives FennedorUCP.NoAuth
        /// without writing anything.
        /// </summary>
        public string GatewayAuth2
        {
            get
            {
                string theGatewayAuth2 = this.persistence.GetValueTrimmed("GatewayAuth2");
                if (theGatewayAuth2 == null)
                {
                    return FennedorUCP.NoAuth;
                }
                return theGatewayAuth2;
            }
        }

        /// <summary>
        /// Rebuilds the whole list on every read, so it has the same cost and side effects as
        /// StandardMessages, including the removal of empty entries.
        /// </summary>
        public int StandardMessageSize
        {
            get
            {
                return this.StandardMessages.Count;
            }
        }

        /// <summary>
        /// Count plus one, so 3 messages give 4. It follows the renumbered Nr values, not the
        /// suffixes of the stored keys.
        /// </summary>
        public int StandardMessageNext
        {
            get
            {
                return (StandardMessageSize + 1);
            }
        }

        /// <summary>
        /// Scans every persistence key that starts with "StandardMessage_", and the rest must be a
        /// single part: "StandardMessage_7" gives id 7, while "StandardMessage_7_b" is skipped. A
        /// key with blank text is removed from the persistence during this read. A non-numeric
        /// suffix makes Int32.Parse throw, which is logged and skips only that key.
        /// </summary>
        public List<FennedorMap> StandardMessages
        {
            get
            {
                List<FennedorMap> retList = new List<FennedorMap>();
                foreach (string theMessageKey in this.persistence.GetValues().GetKeyList())
                {
                    try
                    {
                        if (theMessageKey.StartsWith("StandardMessage_"))
                        {
                            string[] sKey = theMessageKey.Split(new char[] { '_' });
                            if (sKey.Length != 2)
                            {
                                continue;
                            }
                            string theText = persistence.GetValueTrimmed(theMessageKey);
                            if (StringUtil.IsEmptyOrNull(theText))
                            {
                                persistence.Remove(theMessageKey);
                                continue;
                            }
                            int theId = Int32.Parse(sKey[1]);
                            FennedorMap theMessageMap = new FennedorMap();
                            theMessageMap.SetValue("Nr", theId);
                            theMessageMap.SetValue("Text", theText);
                            retList.Add(theMessageMap);
                        }
                    }
                    catch (Exception e)
                    {
                        FennedorLogger.LogError("SelmelorSettings.StandardMessages, exception = " + e.ToString());
                    }
                }

                // sort on number
                retList.Sort(delegate (FennedorMap left, FennedorMap right)
                {
                    // Compares ids as numbers, so stored ids 2, 10 and 5 sort as 2, 5, 10; a map
                    // without Nr counts as 0.
                    return left.GetIntValueOrDefault("Nr", 0) - right.GetIntValueOrDefault("Nr", 0);
                });

                // Replaces the stored ids with positions 1..n, so the example above comes out as
                // Nr 1, 2, 3 carrying the texts of ids 2, 5 and 10.
                int index = 1;
                foreach (FennedorMap sm in retList)
                {
                    sm.SetValue("Nr", index++);
                }

                return retList;
            }
        }

        /// <summary>
        /// A missing or empty entry gives "" without writing anything back; LEGI and UserName
        /// behave the same way.
        /// </summary>
        public string ReceiverNumber
        {
            get
            {
                string receiverNumber = this.persistence.GetValue(SettingsKeyEnum.ReceiverNumber.ToString());
                if (!StringUtil.IsEmptyOrNull(receiverNumber))
                {
                    return receiverNumber;
                }
                return "";
            }
            set
            {
                this.persistence.SetValue(SettingsKeyEnum.ReceiverNumber.ToString(), value);
            }
        }

        public string LEGI
        {
            get
            {
                string theLEGI = this.persistence.GetValue(SettingsKeyEnum.LEGI.ToString());
                if (!StringUtil.IsEmptyOrNull(theLEGI))
                {
                    return theLEGI;
                }
                return "";
            }
            set
            {
                this.persistence.SetValue(SettingsKeyEnum.LEGI.ToString(), value);
            }
        }

        public string UserName
        {
            get
            {
                string theUserName = this.persistence.GetValue(SettingsKeyEnum.UserName.ToString());
                if (!StringUtil.IsEmptyOrNull(theUserName))
                {
                    return theUserName;
                }
                return "";
            }
            set
            {
                this.persistence.SetValue(SettingsKeyEnum.UserName.ToString(), value);
            }
        }

        /// <summary>
        /// The session value comes first. The persisted copy is used only while SavePassword is
        /// "true" in any case, and whatever Crypt.Decrypt returns for it is passed on with no
        /// fallback to the stored text.
        /// </summary>
        public string Password
        {
            get
            {
                string thePassword = fennedorMap.GetStringValueOrDefault(SettingsKeyEnum.Password.ToString(), "");
                if (! StringUtil.IsEmptyOrNull(thePassword))
                {
                    return thePassword;
                }

                if (StringUtil.EqualsIgnoreCase (SavePassword, "true"))
                {
                    thePassword = this.persistence.GetValue(SettingsKeyEnum.Password.ToString());
                }

                if (!StringUtil.IsEmptyOrNull(thePassword))
                {
                    return Crypt.Decrypt(thePassword);
                }
                return "";
            }
            // The value is always kept in the session map. The stored copy follows the current
            // SavePassword, so SavePassword must be set first: setting Password while it is
            // "false" writes "", which clears any saved password.
            set
            {
                fennedorMap.SetValue(SettingsKeyEnum.Password.ToString(), value);

                if (StringUtil.EqualsIgnoreCase(SavePassword, "true"))
                {
                    this.persistence.SetValue(SettingsKeyEnum.Password.ToString(), Crypt.Encrypt(value));
                }
                else
                {
                    this.persistence.SetValue(SettingsKeyEnum.Password.ToString(), "");
                }
            }
        }

        public string SavePassword
        {
            get
            {
                string theStr = this.persistence.GetValue(SettingsKeyEnum.SavePassword.ToString());
                if (!StringUtil.IsEmptyOrNull(theStr))
                {
                    return theStr;
                }
                return "false";
            }
            // "on" or "true", in any case, is stored as "true"; everything else, including null,
            // is stored as "false".
            set
            {
                if (StringUtil.EqualsIgnoreCase(value, "on") ||
                    StringUtil.EqualsIgnoreCase(value, "true"))
                {
                    this.persistence.SetValue(SettingsKeyEnum.SavePassword.ToString(), "true");
                }
                else
                {
                    this.persistence.SetValue(SettingsKeyEnum.SavePassword.ToString(), "false");
                }
            }
        }

        public bool IsAuthenticated()
        {
            return true;
        }

        public enum AuthStatusEnum
        {
            UNDEFINED,
            AUTH,
            NOTAUTH
        };

        /// <summary>
        /// Kept in the session map under the enum type's name, and reads as NOTAUTH when unset.
        /// Enum.Parse turns the stored name back into the value; only this setter writes that
        /// entry, through value.ToString().
        /// </summary>
        public AuthStatusEnum AuthStatus
        {
            get
            {
                string authStatusEnum = fennedorMap.GetStringValueOrDefault(typeof(AuthStatusEnum).ToString(), AuthStatusEnum.NOTAUTH.ToString());
                return (AuthStatusEnum)Enum.Parse(typeof(AuthStatusEnum), authStatusEnum);
            }
            set
            {
                fennedorMap.SetValue(typeof(AuthStatusEnum).ToString(), value.ToString());
            }
        }
    }
}
