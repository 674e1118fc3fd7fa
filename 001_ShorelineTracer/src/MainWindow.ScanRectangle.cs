/*
 * Positions the scan rectangle on the plot and converts a plot point to latitude and longitude.
 */
using Shoreline_Tracer_Library;
using System.Windows;
using System.Windows.Media.Effects;

namespace Shoreline_Tracer
{
    public partial class MainWindow : Window
    {
        public void SetScanR(double x, double y)
        {
            // An empty rectangle is first sized from ClassData.ScanWidth and ScanHeight, but only
            // if both lie within MinScanSize..MaxScanSize; otherwise it stays empty and is not
            // placed.
            if (iScanR.IsEmpty)
            {
                if (ClassData.MinScanSize <= ClassData.ScanWidth &&
                    ClassData.MinScanSize <= ClassData.ScanHeight &&
                    ClassData.ScanWidth <= ClassData.MaxScanSize &&
                    ClassData.ScanHeight <= ClassData.MaxScanSize)
                    SetScanSizeR(ClassData.ScanWidth, ClassData.ScanHeight);
                else
                    return;
            }

            // (x,y) becomes the rectangle's center, plus the calibration offsets. For example, x
            // 600 with width 224 gives X = 488 + ScanXO.
            iScanR.X = (int)x; iScanR.X -= iScanR.Width / 2; iScanR.X += WndCalibrationSettings.ScanXO;
            iScanR.Y = (int)y; iScanR.Y -= iScanR.Height / 2; iScanR.Y += WndCalibrationSettings.ScanYO;
        }


        public void GetPlotLatLon(double x, double y, out double lat, out double lon)
        {
            double px = GetWorldPointX(x);
            double py = GetWorldPointY(y);
            px = GetMod(px);

            // Points outside 0..MP.MaximumPixels after the x wrap give NaN for both values. Inside
            // that range, the pixels divided by 256 are the tile coordinates passed to
            // TileToWorldPos at MP.Scale.
            if (px < 0 || px > MP.MaximumPixels || py < 0 || py > MP.MaximumPixels)
            {
                lat = lon = double.NaN;
                return;
            }

            double xx = px / 256D;
            double yy = py / 256D;

            var Coordinates = ClassTiles.TileToWorldPos(xx, yy, MP.Scale);

            lon = Coordinates.lon;
            lat = Coordinates.lat;
        }
    }

}
