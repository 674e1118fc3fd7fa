namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// One image to classify. ML.NET reads the properties by name as the model's input columns:
    /// the model loads the picture from ImagePath, Label is the expected class (may be empty) and
    /// Image holds the file's bytes for the callers' own checks.
    /// </summary>
    public class ImageItem
    {
        public ImageItem(byte[] image, string label, string imagePath)
        {
            Image = image;
            Label = label;
            ImagePath = imagePath;
        }

        public byte[] Image { get; set; }
        public string Label { get; set; }
        public string ImagePath { get; set; }
    }
}
