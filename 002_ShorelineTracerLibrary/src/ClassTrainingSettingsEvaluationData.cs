using Microsoft.ML.Vision;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// One combination of training settings, as listed by the trainer's settings evaluation.
    /// </summary>
    public class ClassTrainingSettingsEvaluationData
    {
        public ImageClassificationTrainer.Architecture Architecture { get; set; }
        public float LearningRate { get; set; }
        public int BatchSize { get; set; }
        public int Epochs { get; set; }
    }
}
