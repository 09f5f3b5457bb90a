/*
 * Holds the launch settings read from a JSON option file by Newtonsoft.Json, with each property
 * mapped to a hyphenated JSON key. The LocaleID and Theme getters normalize whatever was stored,
 * so callers always get a supported locale and a theme name that matches the theme file names.
 * Properties marked with DefaultValueHandling.Populate take their DefaultValue when the key is
 * absent from the JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace cer_dialog
{
    public class Options
    {
        public Options()
        {
        }

        /// <summary>
        /// Raw stored value. The getter checks it against the supported list on every read, so an
        /// unsupported value is kept but never returned.
        /// </summary>
        private int m_localeID = 1033;
        readonly int[] m_supportedLocaleID = {1029, //Czech(CZE)
                                                1031,//German(GER)
                                                1033,//English(US) ENU
                                                1034, //Spanish(ESN)
                                                1036, //French(FRA)
                                                1038, //Hungarian(HUN)
                                                1040, //Italian(ITA)
                                                1041,//Japanese(JPN)
                                                1042, //Korean(KOR)
                                                1045, //Polish(PLK)
                                                1046,//Portuguese(PTB)
                                                2070,//Portuguese(PTG)
                                                1049, //Russian(RUS)
                                                2052,//S.Chinese(CHS)
                                                1028}; //T.Chinese(CHT)

        [JsonProperty("locale-id")]
        public int LocaleID
        {
            get
            {
                // Unsupported IDs fall back to 1033. For example, a stored 1030 is not in the
                // array, so IndexOf returns -1 and 1033 is returned.
                if (Array.IndexOf(m_supportedLocaleID, m_localeID) > -1)
                    return m_localeID;
                else
                    return 1033;
            }
            set { m_localeID = value; }
        }

        private string m_theme = "Light";
        [JsonProperty("theme")]
        public string Theme
        {
            // Case-insensitive, and returned in the casing used in theme file names. For example,
            // "DARK" gives "Dark", and "Green" or null gives "Light".
            get
            {
                switch (m_theme?.ToLower())
                {
                    case "light": return "Light";
                    case "dark": return "Dark";
                    case "blue": return "Blue";
                    default: return "Light";
                }
            }
            set { m_theme = value; }
        }

        [JsonProperty("app-icon-id")]
        public int AppIconId { get; set; }

        [JsonProperty("app-icon")]
        public string AppIcon { get; set; }

        /// <summary>
        /// With Populate, JSON without a "product-name" key yields this default instead of null.
        /// </summary>
        [DefaultValue("Autodesk")]
        [JsonProperty("product-name",DefaultValueHandling = DefaultValueHandling.Populate)]
        public string ProductName { get; set; }

        [JsonProperty("subscription-email")]
        public string SubscriptionEmail { get; set; }

        [JsonProperty("user-comment")]
        public string UserComment { get; set; }

        [DefaultValue(false)]
        [JsonProperty("require-send",DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool RequireSend { get; set; }

        /// <summary>
        /// Populate matters most here because the default is true, unlike bool's own default, so a
        /// missing key still allows roundtrip.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty("allow-roundtrip",DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool AllowRoundtrip { get; set; }

        [JsonProperty("report-id")]
        public Int64 ReportID { get; set; }

        /// <summary>
        /// When this is non-empty, Main sends the report without showing the dialog.
        /// </summary>
        [JsonProperty("autosend-email")]
        public string AutosendEmail { get; set; }

        /// <summary>
        /// The report server's address. Each file is put at {upload-url}/{report-id}/{file name}.
        /// </summary>
        [JsonProperty("upload-url")]
        public string UploadUrl { get; set; }

        [JsonProperty("report-folder")]
        public string ReportFolder { get; set; }

        /// <summary>
        /// Files can be null when the key is absent, since no default is populated for it.
        /// </summary>
        [JsonProperty("files")]
        public List<string> Files { get; set; }
        
        /// <summary>
        /// Zero means there is no crashed process, and Main waits for the process only when this is
        /// non-zero.
        /// </summary>
        [DefaultValue(0)]
        [JsonProperty("crashed-process-id",DefaultValueHandling = DefaultValueHandling.Populate)]
        public int CrashedProcessID { get; set; }

        [DefaultValue(false)]
        [JsonProperty("allow-autosend",DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool AllowAutoSend { get; set; }

        [DefaultValue(false)]
        [JsonProperty("view-test-data",DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool ViewTestData { get; set; }

        [JsonProperty("computer-name")]
        public string ComputerName { get; set; }
    }
}
