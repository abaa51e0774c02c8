using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Xml;

namespace VisioTask
{
    /// <summary>
    /// A name/value pair queued for the Settings table (SystemManagementSQLiteCoder.Save).
    /// </summary>
    public class SystemManagementSaveItem
    {
        public string name;
        public string value;

        public SystemManagementSaveItem(string _name, string _value)
        {
            name = _name;
            value = _value;
        }
    }

    /// <summary>
    /// A value of the Settings table read through DBQueryQueue.EnqueLoadObject; value is "" when the
    /// name is not stored, and null when the read never ran.
    /// </summary>
    public class SystemManagementLoadItem
    {
        public string name;
        public string value;

        public SystemManagementLoadItem(string _name)
        {
            name = _name;
        }
    }

    /// <summary>
    /// The licence state, kept in the Settings table: a copy is registered (baseStatus
    /// errRegistered, RegName) once the licence server has accepted its key, and otherwise is the
    /// free trial version (errFreeVersion), which expires trialDays days after installation, the
    /// first start of the program with its database. Registration asks the licence server whose
    /// address is the setting LicenceServerUrl.
    /// </summary>
    public static class SystemManagement
    {
        public const int trialDays = 30;
        public const string defaultLicenceServerUrl = "http://localhost:8731/visiotask/register/";

        static readonly object stateLock = new object();
        static string loadedFrom;
        static ErrCodesConst BaseStatus = ErrCodesConst.errFreeVersion;
        static string regName = "";
        // Until it is read, the trial counts as over.
        static DateTime installDate = DateTime.MinValue;

        public static ErrCodesConst baseStatus
        {
            get
            {
                Load();
                return BaseStatus;
            }
        }

        public static string RegName
        {
            get
            {
                Load();
                return regName;
            }
        }

        static string LoadParameter(string name)
        {
            SystemManagementLoadItem item = new SystemManagementLoadItem(name);
            DBQueryQueue.instance.EnqueLoadObject(item);
            return item.value;
        }

        static void SaveParameter(string name, string value)
        {
            DBQueryQueue.instance.EnqueueSaveTask(new SystemManagementSaveItem(name, value));
        }

        /// <summary>
        /// Reads the state once from the database in use. The first start, which finds no
        /// installation date stored, records it; a date that can't be read ends the trial.
        /// </summary>
        static void Load()
        {
            lock (stateLock)
            {
                if (loadedFrom == DataProvaiders.DbConnectionBuilder.DbFilePath)
                    return;
                loadedFrom = DataProvaiders.DbConnectionBuilder.DbFilePath;
                BaseStatus = ErrCodesConst.errFreeVersion;
                regName = "";
                try
                {
                    int status;
                    if (int.TryParse(LoadParameter("baseStatus"), out status) && (ErrCodesConst)status == ErrCodesConst.errRegistered)
                    {
                        BaseStatus = ErrCodesConst.errRegistered;
                        regName = LoadParameter("regName") ?? "";
                    }
                    string date = LoadParameter("installDate");
                    if (date == "")
                    {
                        installDate = DateTime.Now;
                        SaveParameter("installDate", installDate.ToString(SQLiteCoder.DateFormatString, CultureInfo.InvariantCulture));
                    }
                    else if (!DateTime.TryParseExact(date, SQLiteCoder.DateFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out installDate))
                    {
                        installDate = DateTime.MinValue;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, "SystemManagement.Load", true);
                }
            }
        }

        /// <summary>
        /// True when this copy is not registered and the trial period since installation is over.
        /// </summary>
        public static bool CheckIsExpired()
        {
            Load();
            if (BaseStatus == ErrCodesConst.errRegistered)
                return false;
            return DateTime.Now.Date >= installDate.Date.AddDays(trialDays);
        }

        public static void SaveIntParameter(string name, int value)
        {
            try
            {
                SaveParameter(name, value.ToString());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SystemManagement.SaveIntParameter", true);
            }
        }

        /// <summary>
        /// Sends key, e-mail and name to the licence server and returns its answer: errOK or
        /// errRegisteredLocal when it accepts the key (the copy is then registered to name),
        /// errWrongRegKey, errInvalidKey or errKeyLimitReached when it refuses it, errUnknown for any
        /// other answer or when it cannot be reached.
        /// </summary>
        public static ErrCodesConst HttpBaseRegister(string key, string email, string name)
        {
            ErrCodesConst result = ErrCodesConst.errUnknown;
            try
            {
                Load();
                string url = LoadParameter("LicenceServerUrl");
                if (url == "")
                    url = defaultLicenceServerUrl;
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(60);
                    FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<string, string> {
                        { "key", (key ?? "").Trim() }, { "email", (email ?? "").Trim() }, { "name", name ?? "" } });
                    HttpResponseMessage response = client.PostAsync(url, content).Result;
                    string answer = response.Content.ReadAsStringAsync().Result.Trim();
                    int code;
                    if (response.IsSuccessStatusCode && int.TryParse(answer, out code))
                    {
                        switch ((ErrCodesConst)code)
                        {
                            case ErrCodesConst.errOK:
                            case ErrCodesConst.errRegisteredLocal:
                            case ErrCodesConst.errWrongRegKey:
                            case ErrCodesConst.errInvalidKey:
                            case ErrCodesConst.errKeyLimitReached:
                                result = (ErrCodesConst)code;
                                break;
                        }
                    }
                    Helpers.Log.Write("HttpBaseRegister: licence server answered " + answer);
                }
            }
            catch (Exception ex)
            {
                Helpers.Log.WriteError("HttpBaseRegister: " + ex.Message);
                result = ErrCodesConst.errUnknown;
            }

            if (result == ErrCodesConst.errOK || result == ErrCodesConst.errRegisteredLocal)
            {
                lock (stateLock)
                {
                    BaseStatus = ErrCodesConst.errRegistered;
                    regName = name ?? "";
                }
                SaveParameter("regName", regName);
                SaveParameter("regEmail", (email ?? "").Trim());
                SaveParameter("baseStatus", ((int)ErrCodesConst.errRegistered).ToString());
            }
            return result;
        }

        /// <summary>
        /// What `VisioTask.exe --registerbase key email name` does for the installer: registers and
        /// writes the result code to initialLoading.res beside the program, where the installer
        /// reads it (100 and 116 are success).
        /// </summary>
        public static void InstallerRegisterBase(string key, string email, string name)
        {
            ErrCodesConst result = HttpBaseRegister(key, email, name);
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = false;
                using (XmlWriter writer = XmlWriter.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "initialLoading.res"), settings))
                {
                    writer.WriteStartElement("initialLoading");
                    writer.WriteElementString("result", ((int)result).ToString());
                    writer.WriteEndElement();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "InstallerRegisterBase", false);
            }
        }
    }
}
