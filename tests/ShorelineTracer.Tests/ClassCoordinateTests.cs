/*
 * Checks that ClassCoordinate rounds to six decimals, sorts west to east and bounds latitude and
 * longitude.
 */
using Shoreline_Tracer_Library;
using Xunit;

namespace ShorelineTracer.Tests;

public class ClassCoordinateTests {
    [Fact]
    public void Coordinates_RoundToSixDecimals_SortWestToEast_AndCheckTheirBounds() {
        // The seventh decimal decides: 8 rounds 12.3456789 up, while 4 leaves -45.1234564 at
        // -45.123456.
        var c = new ClassCoordinate(12.3456789, -45.1234564);
        Assert.Equal(12.345679, c.lat);
        Assert.Equal(-45.123456, c.lon);

        // Longitude decides, then the higher latitude sorts first.
        var list = new List<ClassCoordinate> {
            new(10, 5), new(20, -5), new(30, 5), new(0, 1)
        };
        list.Sort();
        // Both points at longitude 5 tie, so latitude 30 comes before 10.
        Assert.Equal(new[] { -5.0, 1, 5, 5 }, list.Select(p => p.lon));
        Assert.Equal(new[] { 20.0, 0, 30, 10 }, list.Select(p => p.lat));

        Assert.True(ClassCoordinate.IsValidLat(-90) && ClassCoordinate.IsValidLat(90));
        Assert.False(ClassCoordinate.IsValidLat(90.000001) || ClassCoordinate.IsValidLat(double.NaN));
        // Latitude accepts both ends of ±90, but longitude is half-open: -180 passes and 180
        // fails.
        Assert.True(ClassCoordinate.IsValidLon(-180));
        Assert.False(ClassCoordinate.IsValidLon(180) || ClassCoordinate.IsValidLon(double.NaN));
    }
}
