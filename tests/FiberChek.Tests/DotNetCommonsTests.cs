using EVTARA.FIT.DotNetCommons.Collections;
using Xunit;

namespace FiberChek.Tests
{
    public class DotNetCommonsTests
    {
    }
}
