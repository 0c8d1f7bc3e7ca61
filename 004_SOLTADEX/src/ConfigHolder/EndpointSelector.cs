namespace ConfigHolder
{
    internal class EndpointSelector
    {
        internal static string ServerUrl;

        public static void SetServerUrl(string a)
        {
            EndpointSelector.ServerUrl = a;
        }

        public static int GetEndpointIndex()
        {
            if (EndpointSelector.ServerUrl == Localization.ResourceCipher.ReadEmbeddedString(35718))
                return 0;
            if (EndpointSelector.ServerUrl == Localization.ResourceCipher.ReadEmbeddedString(19886))
                return 1;
            if (EndpointSelector.ServerUrl == Localization.ResourceCipher.ReadEmbeddedString(35744))
                return 2;
            if (EndpointSelector.ServerUrl == Localization.ResourceCipher.ReadEmbeddedString(35772))
                return 3;
            if (EndpointSelector.ServerUrl == Localization.ResourceCipher.ReadEmbeddedString(24028))
                return 4;
            return 0;
        }

        static EndpointSelector()
        {
            EndpointSelector.ServerUrl = Localization.ResourceCipher.ReadEmbeddedString(19886);
        }
    }
}
