/*
 * ObservableCollection of AllocationData rows, adding no members of its own.
 */
using System.Collections.ObjectModel;

namespace MultiMAMConfigurationTool.Models
{
    public sealed class AllocationDataCollection : ObservableCollection<AllocationData>
    {
    }
}
