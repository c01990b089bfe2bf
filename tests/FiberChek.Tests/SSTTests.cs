/*
 * Checks the SST property containers. A PropertyMap holding strings, a negative fractional double,
 * a string list and an integer list is written to JSON text and parsed into a fresh map, and every
 * value must come back unchanged. A second test shows that an ObjectMap keeps a null element in a
 * typed collection.
 */
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.SST;
using EVTARA.FIT.SST.MCOSST;
using System.Linq;
using System.Text;
using Xunit;

namespace FiberChek.Tests
{
    public class SSTTests
    {
        // Device info and report metadata are kept as SST property maps and written to JSON.
        [Fact]
        public void PropertyMapSurvivesJsonRoundTrip()
        {
            var map = new PropertyMap();
            map.SetString("Model", "P5000i");
            // A negative value with a fraction checks that both the sign and the decimal point
            // survive the text form.
            map.SetDouble("Threshold", -12.5);
            var zones = map.SetNewPropertyList("Zones");
            zones.AddString("Core");
            zones.AddString("Cladding");
            var counts = map.SetNewPropertyList("Counts");
            counts.AddInt(3);
            // The zero checks that zero entries in a list are kept and not dropped.
            counts.AddInt(0);

            var json = new StringBuilder();
            SSTUtils.WriteJSON(map, json);
            var read = new PropertyMap();
            SSTUtils.ReadJSONString(json.ToString(), read);

            Assert.Equal("P5000i", read.GetString("Model"));
            Assert.Equal(-12.5, read.GetDouble("Threshold"));
            Assert.Equal(new[] { "Core", "Cladding" }, read.GetPropertyList("Zones").AsStringList().ToArray());
            Assert.Equal(new[] { 3, 0 }, read.GetPropertyList("Counts").AsIntList().ToArray());
        }

        // Overlays keep their circles and lines as object-map collections; a null entry reads back as null.
        [Fact]
        public void ObjectMapCollectionKeepsNullElement()
        {
            // The ObjectMap is built over an empty PropertyMap, so the collection is the only
            // thing it holds.
            var map = new ObjectMap(new PropertyMap());
            map.SetCollection<CircleOverlay>("Circles", new CircleOverlay[] { null });

            Assert.Null(map.GetCollection<CircleOverlay>("Circles").Single());
        }
    }
}
