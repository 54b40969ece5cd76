namespace Browsers.IE
{

    /// <summary>
    /// Set of constants for Internet Explorer
    /// </summary>
    public class IEConstants
    {        
        // Don't really know that these are for, but they signify where users settings are stored
        public const string LAN_SETTINGS = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        /// <summary>
        /// Subkey of LAN_SETTINGS; the connection entries sit one level below the LAN settings
        /// path.
        /// </summary>
        public const string DIALUP_KEY = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Connections";
        // These are the default connections that don't seem to correspond to anything obvious
        public static string[] DIALUP_FILTERS = { "DefaultConnectionSettings", "Microsoft Internet Referral Service", "SavedLegacySettings", "OOBE Registration", "The Internet (1)" };

    }
}
