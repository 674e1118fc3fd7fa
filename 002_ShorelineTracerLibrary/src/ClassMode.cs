namespace Shoreline_Tracer_Library
{
    /// <summary> The program's current mode. </summary>
    public static class ClassMode
    {
        public static MODE Current { get; set; } = MODE.None;
    }
}
