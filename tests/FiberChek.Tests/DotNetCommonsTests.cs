using EVTARA.FIT.DotNetCommons.Collections;
using Xunit;

namespace FiberChek.Tests
{
    public class DotNetCommonsTests
    {
        // Settings read from JSON come back as long or double; the bag must still hand out ints and doubles.
        [Fact]
        public void PropertyBagConvertsAnyNumberAndDefaultsOtherwise()
        {
            var bag = new PropertyBag();
            bag.Set("Count", 7L);
            bag.Set("Ratio", 2);
            bag.Set("Name", "x");

            Assert.Equal(7, bag.GetInt32("Count"));
            Assert.Equal(2.0, bag.GetDouble("Ratio"));
            Assert.Equal(0, bag.GetInt32("Name"));
            Assert.Equal(0, bag.GetInt32("Missing"));
        }
    }
}
