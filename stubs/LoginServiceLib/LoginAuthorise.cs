// Stand-in for the outside central login service library LoginServiceLib: keeps each signed-in session's
// grid settings (column layout per report menu) in memory, keyed by company and session id.
using System.Collections.Generic;

namespace LoginServiceLib
{
    public static class LoginAuthorise
    {
        private static readonly Dictionary<string, Dictionary<string, string>> _settings = new Dictionary<string, Dictionary<string, string>>();

        public static bool SaveUserSetting(string sessionId, string menuId, string column, string companyCode)
        {
            if (string.IsNullOrEmpty(sessionId) || string.IsNullOrEmpty(menuId)) return false;
            lock (_settings)
            {
                Dictionary<string, string> user;
                if (!_settings.TryGetValue(companyCode + "|" + sessionId, out user))
                    _settings[companyCode + "|" + sessionId] = user = new Dictionary<string, string>();
                user[menuId] = column;
            }
            return true;
        }

        // all settings of the session: menu id -> column layout
        public static object GetUserSetting(string sessionId, string companyCode)
        {
            lock (_settings)
            {
                Dictionary<string, string> user;
                return _settings.TryGetValue(companyCode + "|" + sessionId, out user) ? new Dictionary<string, string>(user) : new Dictionary<string, string>();
            }
        }

        // the report renderer stand-in needs no licence: the call is accepted and nothing else is done
        public static void SetStimulsoftLicense()
        {
        }
    }
}
