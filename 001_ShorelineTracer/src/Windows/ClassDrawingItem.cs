using System.IO;
using System.Linq;
using System.Windows.Media.Animation;

namespace Shoreline_Tracer.Windows
{
  /// <summary>
  /// One tile cache layer; FileName is derived from TileCacheFolder only when SetFileName runs, not
  /// when the folder changes.
  /// </summary>
  internal class ClassDrawingItem
  {
    public enum STATE
    {
      Loading,
      Loaded,
      None,
    }


    private bool draw = false;
    private bool tnf = false;
    private float opacity = 1;
    private string filename = "";
    private string filepath = "";
    private string name = "";
    public STATE State = STATE.None;

    public ClassDrawingItem(bool draw,
                            string name,
                            string filePath,
                            float opacity,
                            bool showTNF)
    {
        Name = name;
        Draw = draw;
        Opacity = opacity;
        TileCacheFolder = filePath;
        TNF = showTNF;
        // Must run after TileCacheFolder is set. A folder ending in a separator yields an empty
        // name.
        SetFileName();
    }

    /// <summary>
    /// Leaves FileName empty until SetFileName is called.
    /// </summary>
    public ClassDrawingItem() { }

    /// <summary>
    /// string representing the location of the tile cache
    /// </summary>
    public string TileCacheFolder
    {
      get { return filepath; }
      set
      {
        if (filepath == value) return;

        filepath = value;
      }
    }

    public void SetFileName()
    {
      if (string.IsNullOrWhiteSpace(TileCacheFolder))
      {
        FileName = "{the file path is undefined}";
        return;
      }
      FileName = System.IO.Path.GetFileName(TileCacheFolder);
    }

    /// <summary>
    /// name of the file
    /// </summary>
    public string FileName
    {
      get { return filename; }
      set
      {
        if (filename == value) return;

        filename = value;
      }
    }

    /// <summary>
    /// levels of opacity of the drawn tile, from Clear to Opaque
    /// </summary>
    public float Opacity
    {
      get { return opacity; }
      set
      {
        // The raw value is compared with the stored tenths, so 0.34 still goes through when 0.3 is
        // already stored.
        if (value == opacity) return;

        // round the opacity to the nearest 10th
        opacity = checked((int)(10 * value)) / 10f;

        // level 0 is stupid, so it is 0.1
        if (value < 0.1)
        {
          opacity = .1f;
        }
        // max opacity is opaque
        else if (value > 1) opacity = 1;
      }
    }

    /// <summary>
    /// name given to the tile cache
    /// </summary>
    public string Name
    {
      get { return name; }
      set
      {
        if (name == value) return;

        name = value;
      }
    }

    /// <summary>
    /// should this tile cache be shown
    /// </summary>
    public bool Draw
    {
      get { return draw; }
      set
      {
        if (draw == value) return;

        draw = value;
      }
    }

    /// <summary>
    /// true = this is the TNF, false = this is a secondary visual
    /// </summary>
    public bool TNF
    {
      get { return tnf; }
      set
      {
        if (tnf == value) return;

        tnf = value;
      }
    }
  }
}
