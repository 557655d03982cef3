/*
 * Holds process-wide settings as static fields: a default email provider id, numeric role ids, a
 * step count, certificate identifiers and outbound links. Most fields are public and not readonly,
 * so any code can reassign them at run time and every reader sees the change.
 */
namespace GalriVel
{
    public static class Global
    {
        #region Fields
        public static byte EmailProviderId = 4; // Default provider
        #endregion //end of Fields

        //predefined roles
        public static byte User = 1;
        public static byte Admin = 2;
        public static int MigStepsPerTimeEpoch = 500;
        public static string Thumbprint = "AD9AE61DFB5690A15B01B0C65BCDDD19ECF0EB48";
        public static string Subject = "CN=*.service-host.example, OU=Domain Control Validated";

        #region Static fields that point at web-sites
        // GA the site ID
        public static readonly string GaTrackingId = "UA-XXXXXXXX-X";
        // --- Info link for support page ---
        public static readonly string ObbeTecSupportLink = "http://www.vendor-site.example/support";
        /// <summary>
        /// Unlike the fields above, the readonly link fields cannot be reassigned after the type is
        /// initialized.
        /// </summary>
        public static readonly string LearnMoreLink = "http://www.vendor-site.example/#!activity-sleep-tracker-band/c1sre";
        public static readonly string LearnMoreScale = "http://www.vendor-site.example/#!smart-scale/cy7u";
        #endregion //end of: Static fields that point at web-sites
    }
}
