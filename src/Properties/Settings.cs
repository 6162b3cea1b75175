/*
 * Typed settings over ApplicationSettingsBase: each property casts the base indexer entry named
 * like itself, so the key and the property name must stay identical. User-scoped values are
 * changed at run time and persisted by Save, as the sign-in does.
 */
using System.Configuration;

namespace QRCodeGenerator.Properties
{
    /// <summary>
    /// Saved window position and DPAPI-protected login (user scope), and the payment service
    /// address (application scope, read from QRCodeGenerator.exe.config).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single shared instance so it can be used from several threads.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double WindowLeft
        {
            get { return (double)this["WindowLeft"]; }
            set { this["WindowLeft"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double WindowTop
        {
            get { return (double)this["WindowTop"]; }
            set { this["WindowTop"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double WindowWidth
        {
            get { return (double)this["WindowWidth"]; }
            set { this["WindowWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double WindowHeight
        {
            get { return (double)this["WindowHeight"]; }
            set { this["WindowHeight"] = value; }
        }

        /// <summary>
        /// Holds encrypted text; when it is empty, the sign-in window does not sign in
        /// automatically on load.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Email
        {
            get { return (string)this["Email"]; }
            set { this["Email"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:5000")]
        public string ApiUrl
        {
            // There is no setter because application-scoped values are read-only at run time; the
            // sign-in appends "/login" directly to this value.
            get { return (string)this["ApiUrl"]; }
        }
    }
}
