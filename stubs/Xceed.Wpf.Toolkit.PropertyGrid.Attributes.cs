// Stands in for the PropertyGrid attributes namespace of the Xceed WPF toolkit, which no registry
// here serves. RecData.cs names it in a using and uses nothing from it, so the namespace alone is
// given; it is compiled into HealthCheck, where the using needs it.
namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
}
