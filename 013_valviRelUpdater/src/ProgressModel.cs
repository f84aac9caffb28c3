/*
 * Immutable pair of a progress type and a message; ToString returns just the message, so
 * displaying the object shows only its text.
 */
namespace valviRel.Updater
{
    public class ProgressModel
    {
        public ProgressModel(ProgressType type, string progress)
        {
            Type = type;
            Progress = progress;
        }

        public ProgressType Type { get; }
        public string Progress { get; }

        public override string ToString()
        {
            return Progress;
        }
    }
}
