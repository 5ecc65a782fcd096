using Ride.util;

namespace Ride.@global
{
    /// <summary>
    /// Ids and keys given by the pay channels. They are read from the local config file, as LorsaliaApi
    /// reads its appid and key; until that file holds them, requests go out with the placeholders and
    /// the channels refuse them.
    /// </summary>
    public static class Constant
    {
        public static string ZALVERIX_APP_ID => Config.get("zalverix_app_id", "YOUR_ZALVERIX_APP_ID");
        public static string ZALVERIX_APP_SECRET_ZALVERIX => Config.get("zalverix_app_secret", "YOUR_ZALVERIX_APP_SECRET");
        public static string ZALVERIX_PRIVATE_KEY_MINE => Config.get("zalverix_private_key", "YOUR_ZALVERIX_PRIVATE_KEY");

        /// <summary>
        /// App ids for the two login QR code types of the direct pay channel.
        /// </summary>
        public static string APP_ID_LS => Config.get("tq_app_id_ls", "YOUR_TQ_APP_ID_LS");
        public static string APP_ID_CS => Config.get("tq_app_id_cs", "YOUR_TQ_APP_ID_CS");
    }
}
