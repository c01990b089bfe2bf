// Stand-in for System.Windows.Data.BindingMode (PresentationFramework, not in Mono): only the members the project calls.
namespace System.Windows.Data
{
    /// <summary>
    /// Direction of the data flow of a property binding.
    /// </summary>
    public enum BindingMode
    {
        TwoWay,
        OneWay,
        OneWayToSource
    }
}
