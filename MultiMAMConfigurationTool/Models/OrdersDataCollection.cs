/*
 * ObservableCollection of OrdersData rows, adding no members of its own.
 */
using System.Collections.ObjectModel;

namespace MultiMAMConfigurationTool.Models
{
    public sealed class OrdersDataCollection : ObservableCollection<OrdersData>
    {
    }
}
