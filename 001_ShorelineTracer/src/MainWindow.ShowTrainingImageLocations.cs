/*
 * Fills TrainingImageLocations with the distinct coordinates found in the W, S or L training image
 * lists, or in all three, and then redraws the plot.
 */
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.AppCenter.Crashes;

namespace Shoreline_Tracer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rebuilds the list of training-image locations for W, S, L, "all" or "none" and then
        /// redraws. "none" just clears the list.
        /// </summary>
        public async Task ShouldDrawSelectedTrainingImageLocations(string imageType)
        {
            // retain a list of the locations used
            List<string> labels = new();

            // The list is cleared first, so "none" and any unrecognized type both redraw with no
            // locations.
            TrainingImageLocations.Clear();

            if (imageType == "none")
                goto small_loop;

            try
            {
                // labels is shared by all three passes, so a location present in several sets is
                // added only once. Locations are compared as lat,lon text at six decimals, so
                // points that round to the same text merge into one.
                if (imageType == "all" || imageType == "W")
                    foreach (string file in TrainingImagePointsW.List)
                    {
                        // Files whose names yield no lat,lon are skipped.
                        if (ClassGlobal.GetLatLon(file, out double lat, out double lon))
                        {
                            string label = $"{lat:F6},{lon:F6}";
                            if (!ClassContains.IgnoreCase(labels, label))
                            {
                                labels.Add(label);
                                // Points are stored longitude first.
                                TrainingImageLocations.Add(new(lon, lat));
                            }
                        }
                    }

                if (imageType == "all" || imageType == "S")
                    foreach (string file in TrainingImagePointsS.List)
                    {
                        if (ClassGlobal.GetLatLon(file, out double lat, out double lon))
                        {
                            string label = $"{lat:F6},{lon:F6}";
                            if (!ClassContains.IgnoreCase(labels, label))
                            {
                                labels.Add(label);
                                TrainingImageLocations.Add(new(lon, lat));
                            }
                        }
                    }

                if (imageType == "all" || imageType == "L")
                    foreach (string file in TrainingImagePointsL.List)
                    {
                        if (ClassGlobal.GetLatLon(file, out double lat, out double lon))
                        {
                            string label = $"{lat:F6},{lon:F6}";
                            if (!ClassContains.IgnoreCase(labels, label))
                            {
                                labels.Add(label);
                                TrainingImageLocations.Add(new(lon, lat));
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                // On an exception the locations collected so far are kept, and the redraw below
                // still runs.
                MB.OK(this, ex.Message, "Could not draw the training image locations");
            }

        small_loop:

            await RedrawAsync();
        }
    }
}
