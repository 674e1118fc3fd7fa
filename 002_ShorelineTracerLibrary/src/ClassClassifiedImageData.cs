/*
 * Holds one ML.NET prediction result, mapping the Score and PredictedLabel output columns to
 * fields.
 */
using Microsoft.ML.Data;

namespace Shoreline_Tracer_Library
{
    public class ClassClassifiedImageData
    {
        [ColumnName("Score")]
        public float[] Score = new float[1];

        [ColumnName("PredictedLabel")]
        public string PredictedLabel = "";
    }
}
