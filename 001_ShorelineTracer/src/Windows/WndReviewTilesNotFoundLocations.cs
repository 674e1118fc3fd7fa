/*
 * Holds the user-scoped settings that WndReviewTilesNotFoundLocations keeps between sessions: the
 * review delay, the Repeat, Multiple and Selected options, and the window's startup location, size
 * and position. Each property reads and writes the ApplicationSettingsBase indexer, and the
 * attribute strings give the values used until something is saved.
 */
namespace Shoreline_Tracer.Windows
{
    using System.Configuration;
    using System.Windows;
    using static Shoreline_Tracer.Windows.WndReviewTilesNotFoundLocations;

    public partial class WndReviewTilesNotFoundLocations
    {
        /// <summary>
        /// Protected and nested, so only the window and its subclasses can reach it; the window
        /// holds one instance in DefaultSettings and persists it only in Windows_Closing.
        /// </summary>
        protected sealed class Settings : ApplicationSettingsBase
        {
            [UserScopedSettingAttribute()]
            [DefaultSettingValueAttribute("1.0")]
            public float Seconds
            {
                get => (float)this["seconds"]!;
                set => this["seconds"] = value;
            }

            [UserScopedSettingAttribute()]
            [DefaultSettingValueAttribute("False")]
            public bool Repeat
            {
                get => (bool)this["Repeat"]!;
                set => this["Repeat"] = value;
            }

            [UserScopedSettingAttribute()]
            [DefaultSettingValueAttribute("False")]
            public bool Multiple
            {
                get => (bool)this["Multiple"]!;
                set => this["Multiple"] = value;
            }

            [UserScopedSettingAttribute()]
            [DefaultSettingValueAttribute("True")]
            public bool Selected
            {
                get => (bool)this["Selected"]!;
                set => this["Selected"] = value;
            }

            /// <summary>
            /// CenterScreen applies until the first close, when Windows_Closing switches it to
            /// Manual so that the saved Left and Top are used instead.
            /// </summary>
            [UserScopedSettingAttribute()]
            [DefaultSettingValueAttribute("CenterScreen")]
            public WindowStartupLocation StartupLocation
            {
                get => (WindowStartupLocation)this["StartupLocation"]!;
                set => this["StartupLocation"] = value;
            }

            /// <summary>
            /// Zero means no size has been saved yet; Window_Loaded applies Height and Width only
            /// when both are above zero.
            /// </summary>
            [UserScopedSettingAttribute()]
            [DefaultSettingValueAttribute("0")]
            public double Height
            {
                get => (double)this["Height"]!;
                set => this["Height"] = value;
            }

            [UserScopedSettingAttribute()]
            [DefaultSettingValueAttribute("0")]
            public double Width
            {
                get => (double)this["Width"]!;
                set => this["Width"] = value;
            }

            /// <summary>
            /// Top and Left default to zero and are applied on every load, then adjusted by
            /// ClassGlobal.MoveInToDisplay.
            /// </summary>
            [UserScopedSettingAttribute()]
            [DefaultSettingValueAttribute("0")]
            public double Top
            {
                get => (double)this["Top"]!;
                set => this["Top"] = value;
            }

            [UserScopedSettingAttribute()]
            [DefaultSettingValueAttribute("0")]
            public double Left
            {
                get => (double)this["Left"]!;
                set => this["Left"] = value;
            }
        }
    }
}
