/*
 * Centration test settings: a flag that turns the test on, and the horizontal and vertical limits
 * as doubles. Changes are reported both through property notification and to the settings tree.
 */
using System.ComponentModel;
using XmlObjectMapping.TreeSettings;

namespace EVTARA.FIT.FiberChek.NEW.Settings
{
    public interface ICentration : INotifyPropertyChanged, INotifySettingChanged
    {
        //These should be generic for all microscopes...
        bool EnableTest { get; set; }
        double HorizontalLimit { get; set; }
        double VerticalLimit { get; set; }
    }
}
