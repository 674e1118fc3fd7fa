namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// One training image: its path and its class, the name of the folder it lies in. The names
    /// match ImageItem's input columns, so a model trained on these rows predicts ImageItems.
    /// </summary>
    public class ClassTrainingImageData
    {
        public ClassTrainingImageData(string imagePath, string label)
        {
            ImagePath = imagePath;
            Label = label;
        }

        public string ImagePath { get; set; }
        public string Label { get; set; }
    }
}
