// Stand-in for the camera API's rule actions (Telvonex.Vapix.ActionRules.Actions and its V1 and V2
// templates): what a rule does, made from one of the camera's action templates.
namespace Telvonex.Vapix.ActionRules.Actions
{
    using Telvonex.Vapix.ActionRules.Recipients;

    /// <summary>
    ///     An action of a rule, made from a template of the camera.
    /// </summary>
    public abstract class Action
    {
        protected Action(string name, string templateId, Recipient recipient = null)
        {
            this.Name = name;
            this.Template = templateId;
            this.Recipient = recipient;
        }

        public string Name { get; private set; }

        /// <summary>Gets the template the action is made from.</summary>
        public string Template { get; private set; }

        /// <summary>Gets who the action sends to, or null.</summary>
        public Recipient Recipient { get; private set; }
    }
}

namespace Telvonex.Vapix.ActionRules.Actions.V1
{
    /// <summary>Colours of the status LED.</summary>
    public enum LedColor
    {
        None,
        Red,
        Green,
        Amber
    }

    /// <summary>How long the LED shows.</summary>
    public enum LedDuration
    {
        Once,
        WhileActive,
        Forever
    }

    /// <summary>
    ///     Records a stream to local storage while the rule is active.
    /// </summary>
    public class RecordToLocalStorage : Action
    {
        public const string TemplateId = "com.telvonex.action.fixed.recording.storage";

        public RecordToLocalStorage(string name, string streamOptions, int preBuffer, int postBuffer, bool isRunningAsLongAsActive, string storageId)
            : base(name, TemplateId)
        {
            this.StreamOptions = streamOptions;
            this.PreBuffer = preBuffer;
            this.PostBuffer = postBuffer;
            this.IsRunningAsLongAsActive = isRunningAsLongAsActive;
            this.StorageId = storageId;
        }

        public string StreamOptions { get; private set; }

        public int PreBuffer { get; private set; }

        public int PostBuffer { get; private set; }

        public bool IsRunningAsLongAsActive { get; private set; }

        public string StorageId { get; private set; }
    }

    /// <summary>
    ///     Flashes the status LED.
    /// </summary>
    public class LedControl : Action
    {
        public const string TemplateId = "com.telvonex.action.fixed.ledcontrol";

        public LedControl(string name, string led, LedColor[] colors, LedDuration duration, int interval)
            : base(name, TemplateId)
        {
            this.Led = led;
            this.Colors = colors;
            this.Duration = duration;
            this.Interval = interval;
        }

        public string Led { get; private set; }

        public LedColor[] Colors { get; private set; }

        public LedDuration Duration { get; private set; }

        public int Interval { get; private set; }
    }
}

namespace Telvonex.Vapix.ActionRules.Actions.V2
{
    using Telvonex.Vapix.ActionRules.Recipients;

    /// <summary>Colours of the status LED.</summary>
    public enum LedColor
    {
        None,
        Red,
        Green,
        Amber
    }

    /// <summary>
    ///     Records a stream to local storage, with no time limit.
    /// </summary>
    public class RecordToLocalStorageUnlimited : Action
    {
        public const string TemplateId = "com.telvonex.action.unlimited.recording.storage";

        public RecordToLocalStorageUnlimited(string name, string streamOptions, int preBuffer, int postBuffer, string storageId)
            : base(name, TemplateId)
        {
            this.StreamOptions = streamOptions;
            this.PreBuffer = preBuffer;
            this.PostBuffer = postBuffer;
            this.StorageId = storageId;
        }

        public string StreamOptions { get; private set; }

        public int PreBuffer { get; private set; }

        public int PostBuffer { get; private set; }

        public string StorageId { get; private set; }
    }

    /// <summary>
    ///     Flashes the status LED while the rule is active.
    /// </summary>
    public class LedControlUnlimited : Action
    {
        public const string TemplateId = "com.telvonex.action.unlimited.ledcontrol";

        public LedControlUnlimited(string name, string led, LedColor[] colors, int interval)
            : base(name, TemplateId)
        {
            this.Led = led;
            this.Colors = colors;
            this.Interval = interval;
        }

        public string Led { get; private set; }

        public LedColor[] Colors { get; private set; }

        public int Interval { get; private set; }
    }

    /// <summary>
    ///     Sends a fixed number of images to a recipient.
    /// </summary>
    public class SendImagesFixed : Action
    {
        public const string TemplateId = "com.telvonex.action.fixed.send_images";

        public SendImagesFixed(Recipient recipient, string name, int imagesPerMail, int preDuration, int postDuration, string fileName, int qualityOfService, int maxSequenceNumber, string streamOptions, int maxImages)
            : base(name, TemplateId, recipient)
        {
            this.ImagesPerMail = imagesPerMail;
            this.PreDuration = preDuration;
            this.PostDuration = postDuration;
            this.FileName = fileName;
            this.QualityOfService = qualityOfService;
            this.MaxSequenceNumber = maxSequenceNumber;
            this.StreamOptions = streamOptions;
            this.MaxImages = maxImages;
        }

        public int ImagesPerMail { get; private set; }

        public int PreDuration { get; private set; }

        public int PostDuration { get; private set; }

        public string FileName { get; private set; }

        public int QualityOfService { get; private set; }

        public int MaxSequenceNumber { get; private set; }

        public string StreamOptions { get; private set; }

        public int MaxImages { get; private set; }
    }
}
