// Stand-in for the Microsoft.ML.Vision package, which NuGet does not serve: only the architecture names the program uses.
namespace Microsoft.ML.Vision
{
    /// <summary>
    /// Holds the network architectures the trainer window lists. The order and values match the
    /// package's enum, because the window casts 0..3 to it.
    /// </summary>
    public sealed class ImageClassificationTrainer
    {
        public enum Architecture { ResnetV2101, InceptionV3, MobilenetV2, ResnetV250 }
    }
}
