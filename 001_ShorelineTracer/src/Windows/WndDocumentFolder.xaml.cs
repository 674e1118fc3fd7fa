/*
 * Dialog that asks the user to choose a document folder and reports the choice through
 * DialogResult: true from the open-folder button, and false from the shutdown button or from
 * closing with no result while no session exists. Settings for the current session are loaded
 * under this window's name on load. When no session exists at close, the window's state, size and
 * position are saved. Each time it is shown, it is moved back on screen, raised and focused on the
 * OK button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Input;

using Shoreline_Tracer;
using Shoreline_Tracer.Classes;

using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows;

/// <summary>
/// Directs the user to choose a working document folder.
/// </summary>
public partial class WndDocumentFolder : Window
{
    private readonly ClassLog Log = new("WndDocumentFolder");

    /// <summary>
    /// Filled in Window_Loaded and written back in Window_Closing.
    /// </summary>
    protected ClassSettings settings = new();

    public WndDocumentFolder()
	{
        InitializeComponent();

        Owner = MainWindow.Object; // For Microsoft: set the window owner ASAP.
	}

    private void
    Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
    {
        if (e.Key == Key.F1)
        {
            try
            {
                ClassHelp.Show("Document Folder create-select");
            }
            catch (Exception ex)
            {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
            // Marks F1 as handled even when Help fails, so the key goes no further.
            e.Handled = true;
        }
    }

    private void
    Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _1)
    {
        if (IsVisible)
        {
            // Move the window if it is off screen.

            Rectangle area = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point(10, 10));

            // Only the top and left edges are clamped to zero; a window past the right or bottom
            // edge is pulled back, e.g. Left 5000, area.Right 1920, width 400 gives Left 1820.
            if (Left < 0) Left = 0;

            if (Left > area.Right) Left = area.Right - Math.Min(100, ActualWidth);

            if (Top < 0) Top = 0;

            if (Top > area.Bottom) Top = area.Bottom - Math.Min(100, ActualHeight);

            // The Topmost toggling increments the stacking order, which desn't happen with Activate() alone.

            Topmost = true;
            Activate();
            Topmost = false;

            bnOkay.Focus();
        }
    }

    private void
    Window_Closing(object c, CancelEventArgs e)
    {
        if (IsVisible && !ClassSession.Exists())
        {
            // Keeps a true result already set by a button.
            DialogResult ??= false;

            settings.SetWindowStartupLocation(WindowStartupLocation.Manual);
            settings.SetWindowState(WindowState);
            // The state is stored first, then reset to Normal before the size and position are
            // read.
            WindowState = WindowState.Normal;
            settings.SetDouble("Height", ActualHeight);
            settings.SetDouble("Width", ActualWidth);
            settings.SetDouble("Left", Left);
            settings.SetDouble("Top", Top);
            settings.Save();
        }
    }

	private void
	Window_Loaded(object c, RoutedEventArgs _1)
	{
		try
		{
			settings.Load(ClassSession.Current, "WndDocumentFolder");
		}
		catch (Exception ex)
		{
			// A load failure is only logged; the window still opens.
			Log.Write(true, "@E33.001", "MainWindow.Window_Loaded: " + ex.Message);
		}
	}

	private
	void Button_OpenFolderBrowser(object c, RoutedEventArgs _1)
    {
        DialogResult = true; Close(); // Causes the calling stack to continue.
    }

    private
    async void Button_UpdateShorelineTrace(object c, RoutedEventArgs _1)
    {
        // The dialog stays open while this runs.
        await MainWindow.Object.ShouldUpdateVersion2();
    }

    private
    void Button_Shutdown(object c, RoutedEventArgs _1)
    {
		DialogResult = false; Close();
    }

    private void Button_Help(object c, RoutedEventArgs _1)
    {
        try
        {
            ClassHelp.Show("Document Folder create-select");
        }
        catch (Exception ex)
        {
            MB.OK(this, ex.Message, "Could not show the Help topic");
        }
    }
}
