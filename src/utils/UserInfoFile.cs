/*
 * Writes the user's contact details, comment and machine facts as one JSON object to userinfo.json
 * in the report folder, replacing any earlier file there; EditViewModel.Send passes the returned
 * path on to PendingFiles.Send.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace cer_dialog.utils
{
    public static class UserInfoFile
    {
        /// <summary>
        /// Writes userinfo.json into the report folder and returns its path.
        /// </summary>
        public static string Create( string reportFolder, string email, string subscriptionEmail, string userComment, bool viewTestData, string computerName, int localeID )
        {
            // Json.NET's default settings write a null email or comment as JSON null rather than
            // leaving the key out.
            var userInfo = new Dictionary<string, object>
            {
                ["email"] = email,
                ["subscription-email"] = subscriptionEmail,
                ["user-comment"] = userComment,
                ["view-test-data"] = viewTestData,
                ["computer-name"] = computerName,
                ["locale-id"] = localeID,
            };
            string path = Path.Combine(reportFolder, "userinfo.json");
            File.WriteAllText(path, JsonConvert.SerializeObject(userInfo));
            return path;
        }
    }
}
