namespace Services.Components.SetupParameters
{
    /// <summary>
    /// A camera chosen in the setup wizard: where it answers and what it runs.
    /// </summary>
    public class WizardCamera
    {
        public WizardCamera(string address, int port, string modelName, string firmwareVersion)
        {
            this.Address = address;
            this.Port = port;
            this.ModelName = modelName;
            this.FirmwareVersion = firmwareVersion;
        }

        public string Address { get; private set; }

        public int Port { get; private set; }

        public string ModelName { get; private set; }

        public string FirmwareVersion { get; private set; }
    }
}
