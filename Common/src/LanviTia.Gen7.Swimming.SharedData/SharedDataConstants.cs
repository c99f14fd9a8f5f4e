namespace LanviTia.Gen7.Swimming.SharedData
{
    /// <summary>Constants shared by the timer and its clients.</summary>
    public static class SharedDataConstants
    {
        /// <summary>The password of the client certificate embedded in the client (a self-signed certificate made for this project).</summary>
        public const string CertSecret = "gen7-client";

        /// <summary>The client name under which the licence service is asked (resource-owner password grant).</summary>
        public const string TenDukeRopwg = "gen7-swimming-ropwg";
    }
}
